/*
 * Starts the WPF client. The constructor registers the session and crash handlers, loads
 * CyveTorSettings and shows a splash screen. The Startup handler then runs StartApplication and
 * closes the splash screen however that call ends. StartApplication builds the application
 * settings, merges the theme, configures the IoC container, layers the global settings sources and
 * sets up logging. It then blocks on the application controller's RunAsync, whose result decides
 * whether the UI client runs or the process shuts down. The controller, error report sender and
 * settings file fields it fills are shared with the session-ending and unhandled-exception
 * handlers, which therefore must cope with them still being null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Oblatix.CyveTor.Client.AppSettings;
using Oblatix.CyveTor.Client.Main;
using Oblatix.CyveTor.Client.Main.Logic;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Common.ErrorReports;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Common.StartupServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Logging.ProcessInfo;
using Oblatix.CyveTor.Shared.Screenshots;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.Windows;

namespace Oblatix.CyveTor.Client.WpfApp
{
    public partial class App
    {
        /// <summary>
        /// Filled only after the controller has been started, or in the failed-start path when
        /// ApplicationController is already initialized. Until then the session-ending handler
        /// skips shutdown through the null-conditional call, and the exception handler receives
        /// null.
        /// </summary>
        private IApplicationController _applicationController;
        private ErrorReportSender _errorReportSender;
        private SettingsFile _settingsFile;
        private readonly SplashScreen _splashScreen;
       
        private readonly CyveTorSettings _cyveTorSettings;

        /// <summary>
        /// Lazily computed backing value, where Unspecified (the enum default) means not computed
        /// yet. Both values the getter can store differ from Unspecified, so the check runs at most
        /// once per successful assignment.
        /// </summary>
        private BitmapScalingMode _iconScalingMode;

        public BitmapScalingMode IconScalingMode
        {
            get
            {
                if (_iconScalingMode == BitmapScalingMode.Unspecified)
                {
                    try
                    {
                        // A throwaway HwndSource exposes the device transform. M11 is the
                        // horizontal DPI scale, so 96 DPI gives 1.0 and NearestNeighbor, while 120
                        // DPI gives 1.25 and LowQuality.
                        using (var source = new HwndSource(default(HwndSourceParameters)))
                        {
                            _iconScalingMode = source.CompositionTarget != null && source.CompositionTarget.TransformToDevice.M11 != 1d
                                ? BitmapScalingMode.LowQuality
                                : BitmapScalingMode.NearestNeighbor;
                        }
                    }
                    catch
                    {
                        // Any failure while creating the window source falls back to LowQuality,
                        // which is also cached, so the probe is not retried.
                        _iconScalingMode = BitmapScalingMode.LowQuality;
                    }
                }
                return _iconScalingMode;
            }
        }

        public App()
        {
            // zahajeni měření startup časů
            Stopwatch.StartNew();

            // zapneme podporu pro TLS 1.1 a 1.2
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // hook na systémové události
            SessionEnding += Application_SessionEnding;
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // načtení nastavení
            try
            {
                // This readonly field stays null when loading throws, which is the signal
                // Application_Startup checks before doing anything.
                _cyveTorSettings = CyveTorSettings.Load();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error loading CyveTorSettings.xml!\n\n" + exception);
                // Returning here also leaves _splashScreen unassigned. That is why
                // Application_Startup must test the settings before it touches the splash screen.
                Shutdown();
                return;
            }

            // zobrazení SplashScreenu
            const string splashScreenImagePath = "images/clientsplashscreen.png";
            _splashScreen = new SplashScreen(splashScreenImagePath);
            // With autoClose false, the splash screen stays up until the explicit Close in
            // Application_Startup rather than closing when the app finishes loading.
            _splashScreen.Show(false);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The settings failed to load: the constructor has shown the error and called Shutdown.
            if (_cyveTorSettings == null) return;

            try
            {
                StartApplication(e);
            }
            finally
            {
                // The zero TimeSpan closes the splash screen with no fade. Because this runs in
                // finally, it happens whether StartApplication returns, shuts down or throws.
                _splashScreen.Close(new TimeSpan());
            }
        }
        
        private void StartApplication(StartupEventArgs e)
        {
            // Null when the settings carry no StartupArguments element. The null is passed on to
            // both consumers below.
            var shortNameInArguments = _cyveTorSettings.StartupArguments?.Value;

            // nastavení informací o systemu
            SystemInfo.Current = new WindowsSystemInfo(e.Args, shortNameInArguments);
            var startupArguments = new StartupArguments(e.Args, shortNameInArguments);

            // nastavení aplikace
            var applicationSettings = new ApplicationSettings(startupArguments, _cyveTorSettings,
                SettingsFileRepositoryFactory.Create);

            // naloadování cyvetor themes
            var themeName = applicationSettings.LocalSettings.Theme;
            // The theme name is spliced into a relative pack path, so theme X loads
            // Themes/XTheme/Main.xaml. A name with no matching folder makes LoadComponent throw
            // before the container exists.
            Current.Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new Uri($"Themes/{themeName}Theme/Main.xaml", UriKind.Relative)));

            // pokud se rozhodneme pro software rendering, musíme nastavit RenderMode dřív, než se vytvoří první instance WPF objektu
            if (applicationSettings.HardwareAccelerationDisabled)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            // inicializace interprocess locku pro GAS
            var globalAppSettingsUpdaterLock =
                new MutexGlobalAppSettingsUpdaterLock(applicationSettings.LocalSettingsFolder);

            // inicializace GAS
            var globalAppSettings = new GlobalAppSettings(globalAppSettingsUpdaterLock);

            // nastavení Screenshot storage
            ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

            // inicializace IOC kontejneru
            IServiceLocator serviceLocator = new ApplicationConfigurator()
                .WithInstance(applicationSettings)
                .WithInstance(globalAppSettings)
                .WithInstance(startupArguments)
                .WithInstance<SynchronizationContext>(SynchronizationContext.Current)
                .WithAssembly(typeof(SharedModule).Assembly)
                .WithAssembly(typeof(CommonModule).Assembly)
                .WithAssembly(typeof(CommonOModule).Assembly)
                .WithAssembly(typeof(ClientModule).Assembly)
                .WithAssembly(typeof(global::CyveTor.Client.ApplicationControlling.ApplicationControllingModule).Assembly)
                .Configure();

            //inicializace - IOC kontejneru
            ViewHelper.ServiceLocator = serviceLocator;

            // výchozí settings source
            var defaultSource = new DynamicSettings()
                .Update("plugins.cacheDirSuffix", ".UI");
            // The default source carries only the plugins.cacheDirSuffix value ".UI" and is set
            // separately from the sources added below.
            var defaultMemorySource = new MemorySettingsSource(defaultSource);
            globalAppSettings.SetDefaultSource(defaultMemorySource);

            // legacy settings source
            var cyvetorSettingsSource = new LegacySettingsSource(applicationSettings, serviceLocator.GetInstance<IPasswordEncryptor>());
            // The legacy source needs IPasswordEncryptor from the container, so it can only be built after
            // Configure.
            globalAppSettings.AddSource(cyvetorSettingsSource);

            // settings source pro nastavení ze složky aplikace
            var dynamicSettingsFilePath = Path.Combine(Paths.ApplicationDir, "CyveTorTrackerSettings.json");
            // The same file name is read from two folders, first the application directory and
            // then LocalSettingsFolder.
            var appDirFileSettingsSource = new FileSettingsSource(dynamicSettingsFilePath);
            globalAppSettings.AddSource(appDirFileSettingsSource);

            // settings source pro nastavení ze složky LocalSettingsFolder
            var localFileSettingsFilePath = Path.Combine(applicationSettings.LocalSettingsFolder, "CyveTorTrackerSettings.json");
            var localFileSettingsSource = new FileSettingsSource(localFileSettingsFilePath);
            globalAppSettings.AddSource(localFileSettingsSource);

            // settings source pro messaging
            var messagingSettingsSource = serviceLocator.GetInstance<MessagingSettingsSource>();
            // MessagingSettingsSource is resolved from the container, so this source too can only
            // be added after Configure.
            globalAppSettings.AddSource(messagingSettingsSource);

            // registrace startup operací
            serviceLocator
                .GetInstance<IStartupServiceRegistry>()
                .AddWindowsClientUiServices();

            // registrace UI scheduleru pro dispatching tasků do UI vlákna
            UITaskScheduler.Current = TaskScheduler.FromCurrentSynchronizationContext();

            // inicializace logování
            ApplicationLog.Initialize(
                serviceLocator.GetInstance<IGlobalAppSettingsSnapshot>(),
                Path.Combine(applicationSettings.LogsFolder, "CyveTorClient.log"));

            // nastavení úrovně logování
            ApplicationLog.LoggingLevel = _cyveTorSettings.Log?.Level == null ? LogEntryType.Warning : (LogEntryType) _cyveTorSettings.Log.Level;

            // zalogování info o startupu
            ApplicationLog.WriteStartupInfo();

            // The render mode itself was set before any WPF object existed, but this message can
            // only be written now that ApplicationLog is initialized.
            if (applicationSettings.HardwareAccelerationDisabled)
            {
                ApplicationLog.WriteInfo("ProcessRenderMode set to SoftwareOnly");
            }

            // inicializace logování procesů
            ProcessInfoLog.Initialize(
                serviceLocator.GetInstance<IGlobalAppSettingsSnapshot>(),
                Path.Combine(applicationSettings.LogsFolder, "CyveTorClientProcessInfo.log"));

            //////////////////////////////////////////////////////////////////////////////
            // od tady se zahajuje logika klienta
            //////////////////////////////////////////////////////////////////////////////

            // spuštení application controlleru
            var applicationController = serviceLocator.GetInstance<global::CyveTor.Client.ApplicationControlling.IApplicationController>();
            // The arguments are the raw process arguments, not the parsed StartupArguments built
            // earlier.
            var canRunAsync = applicationController.RunAsync(e.Args);
            // Reading Result blocks the startup thread until the controller decides whether the
            // client may run.
            var result = canRunAsync.Result;

            if (result)
            {
                // This is the Oblatix IApplicationController, not the ApplicationControlling one
                // used above. The fields are set only on a successful start, so until then the
                // session and error handlers receive null.
                _applicationController = serviceLocator.GetInstance<IApplicationController>();
                _errorReportSender = serviceLocator.GetInstance<ErrorReportSender>();
                _settingsFile = serviceLocator.GetInstance<SettingsFile>();

                // The current culture can be read-only, so a clone is edited and then installed on
                // the thread.
                var newCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                // The long date becomes the weekday, the culture's month-day pattern and the year.
                // For en-US, whose MonthDayPattern is "MMMM d", this yields "dddd, MMMM d yyyy".
                newCulture.DateTimeFormat.LongDatePattern = string.Format("dddd, {0} yyyy", newCulture.DateTimeFormat.MonthDayPattern);
                Thread.CurrentThread.CurrentCulture = newCulture;

                //Instance aplikace - UI klient
                serviceLocator.GetInstance<ClientApplicationInstance>().Run();
                // Returning here skips the startup-failure message below, which therefore shows
                // only when the controller refused to run.
                return;
            }
            else
            {
                // When the static ApplicationController is initialized, shutdown goes through it.
                // Otherwise the WPF application is shut down directly.
                if (ApplicationController.IsInitialized)
                {
                    _applicationController = serviceLocator.GetInstance<IApplicationController>();
                    _applicationController.ShutdownApplication();
                }
                else
                {
                    Current.Shutdown();
                }
                // The ApplicationControlling controller is exited and waited on in both branches
                // after shutdown is requested.
                applicationController.ExitAsync().Wait();
            }

            // The message is set elsewhere by a failing startup service. Null means there is
            // nothing to report.
            if (StartupServiceFailureShutdownMessage.Message != null)
            {
                MessageBox.Show(StartupServiceFailureShutdownMessage.Message);
            }
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            ApplicationLog.WriteInfo("Session ending.");

            // ukončení aplikace při Session Ending
            _applicationController?.ShutdownApplication();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case null is passed. This path
            // waits for the user because the process may be terminating.
            OnUnhandledException(e.ExceptionObject as Exception, true);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running. That happens only when
            // the handler returns true.
            e.Handled = OnUnhandledException(e.Exception, false);
        }

        private bool OnUnhandledException(Exception exception, bool waitForUser)
        {
            // The three fields may still be null if the exception occurs before a successful
            // start.
            return UnhandledExceptionHandler.Handle(exception, _applicationController, _errorReportSender, _settingsFile, waitForUser);
        }
    }
}
