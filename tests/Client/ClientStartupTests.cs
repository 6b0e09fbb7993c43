using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client;
using CyveTor.Client.ApplicationControlling;
using CyveTor.Client.Synchronization;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.AppSettings;
using Oblatix.CyveTor.Client.Main.Logic;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Common.StartupServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.Sqlite;
using Xunit;

namespace CyveTor.Tests.Client
{
    /// <summary>
    /// The steps of App.StartApplication that run without WPF, in its order, over files written here.
    /// </summary>
    public class ClientStartupTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CyveTorClient-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // An IOException while deleting leaves the folder behind instead of failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private (ApplicationSettings, GlobalAppSettings, IServiceLocator) Start(string settingsXml)
        {
            Directory.CreateDirectory(folder);
            var settingsPath = Path.Combine(folder, CyveTorSettings.FileName);
            File.WriteAllText(settingsPath, settingsXml);

            var cyveTorSettings = CyveTorSettings.Load(settingsPath);
            // The command-line "/minimized" is combined with the StartupArguments value from the
            // settings file.
            var startupArguments = new StartupArguments(new[] { "/minimized" }, cyveTorSettings.StartupArguments?.Value);
            var applicationSettings = new ApplicationSettings(startupArguments, cyveTorSettings, SettingsFileRepositoryFactory.Create);
            var globalAppSettings = new GlobalAppSettings(new MutexGlobalAppSettingsUpdaterLock(applicationSettings.LocalSettingsFolder));
            var serviceLocator = new ApplicationConfigurator()
                .WithInstance(applicationSettings)
                .WithInstance(globalAppSettings)
                .WithInstance(startupArguments)
                .WithInstance<SynchronizationContext>(new SynchronizationContext())
                .WithAssembly(typeof(SharedModule).Assembly)
                .WithAssembly(new LoadableTypesAssembly(typeof(CommonModule).Assembly))
                .WithAssembly(typeof(CommonOModule).Assembly)
                .WithAssembly(new LoadableTypesAssembly(typeof(ClientModule).Assembly))
                .WithAssembly(typeof(ApplicationControllingModule).Assembly)
                .Configure();

            // The default source holds "plugins.cacheDirSuffix" = ".UI" until a later source sets
            // it.
            globalAppSettings.SetDefaultSource(new MemorySettingsSource(new DynamicSettings().Update("plugins.cacheDirSuffix", ".UI")));
            // Reads settings such as the server from the settings file, decrypting the password
            // with the container's encryptor.
            globalAppSettings.AddSource(new LegacySettingsSource(applicationSettings, serviceLocator.GetInstance<IPasswordEncryptor>()));
            // The app-folder file comes before the local one, so the local file wins on shared
            // keys: "b" reads "local", not "app".
            globalAppSettings.AddSource(new FileSettingsSource(Path.Combine(folder, "CyveTorTrackerSettings.json")));
            globalAppSettings.AddSource(new FileSettingsSource(Path.Combine(applicationSettings.LocalSettingsFolder, "CyveTorTrackerSettings.json")));
            globalAppSettings.AddSource(serviceLocator.GetInstance<MessagingSettingsSource>());
            return (applicationSettings, globalAppSettings, serviceLocator);
        }

        [Fact]
        public async Task SettingsComeFromTheFilesInSourceOrderAndUpdatesGoToTheLocalFile()
        {
            var local = Path.Combine(folder, "Local");
            Directory.CreateDirectory(local);
            // A LocalSettings file in the folder that LocalSettingsFolder names supplies Theme and
            // the acceleration flag.
            File.WriteAllText(Path.Combine(local, ApplicationSettings.LocalSettingsFileName),
                "<LocalSettings><Theme>Dark</Theme><HardwareAccelerationDisabled>true</HardwareAccelerationDisabled></LocalSettings>");
            File.WriteAllText(Path.Combine(folder, "CyveTorTrackerSettings.json"), "{ \"a\": \"app\", \"b\": \"app\" }");
            File.WriteAllText(Path.Combine(local, "CyveTorTrackerSettings.json"), "{ \"b\": \"local\", \"n\": 5 }");
            // The settings file stores the password encrypted, and the snapshot hands back
            // "secret".
            var password = new PasswordEncryptor().Encrypt("secret");

            var (applicationSettings, globalAppSettings, serviceLocator) = Start(
                "<CyveTorSettings><StartupArguments Value=\"ct\" /><Log Level=\"2\" />"
                + "<LocalSettingsFolder Path=\"" + local + "\" /><DataFolder Path=\"" + Path.Combine(folder, "Data") + "\" />"
                + "<Server Id=\"s1\" Url=\"http://localhost:1/\" Username=\"u\" Password=\"" + password + "\" /></CyveTorSettings>");

            Assert.Equal("ct", applicationSettings.StartupArguments.ShortName);
            Assert.Equal(2, applicationSettings.CyveTorSettings.Log.Level);
            Assert.Equal("Dark", applicationSettings.LocalSettings.Theme);
            Assert.True(applicationSettings.HardwareAccelerationDisabled);
            Assert.True(Directory.Exists(applicationSettings.LogsFolder));

            var snapshot = serviceLocator.GetInstance<IGlobalAppSettingsSnapshot>();
            Assert.Equal(Path.Combine(folder, "Data"), snapshot.TimelineDataPath);
            Assert.Equal(".UI", snapshot.Get<string>("plugins.cacheDirSuffix"));
            Assert.Equal("app", snapshot.Get<string>("a"));
            Assert.Equal("local", snapshot.Get<string>("b"));
            Assert.Equal(5, snapshot.Get<int>("n"));
            var server = snapshot.GetServer();
            Assert.Equal(("s1", "http://localhost:1/", "u", "secret"), (server.Id, server.Url, server.Username, server.Password));

            // Disposing the updater releases the updater lock.
            using (var updater = await globalAppSettings.CreateUpdaterAsync(CancellationToken.None))
            {
                updater.SetValue("b", "updated");
                await updater.SaveAsync(CancellationToken.None);
            }
            Assert.Equal("updated", globalAppSettings.GetSnapshot().Get<string>("b"));
            // The update is written to the local file, and "a" still comes from the app-folder
            // file.
            Assert.Contains("updated", File.ReadAllText(Path.Combine(local, "CyveTorTrackerSettings.json")));
            Assert.Equal("app", globalAppSettings.GetSnapshot().Get<string>("a"));
        }

        [Fact]
        public async Task ContainerServesWhatAppAsksForAndStartsTheSynchronizationOnce()
        {
            var (applicationSettings, globalAppSettings, serviceLocator) = Start(
                "<CyveTorSettings><LocalSettingsFolder Path=\"" + Path.Combine(folder, "Local") + "\" /></CyveTorSettings>");

            // With no LocalSettings file, Theme is "Light".
            Assert.Equal("Light", applicationSettings.LocalSettings.Theme);
            // GlobalAppSettings itself serves the snapshot interface.
            Assert.Same(globalAppSettings, serviceLocator.GetInstance<IGlobalAppSettingsSnapshot>());
            Assert.Same(serviceLocator.GetInstance<SettingsFile>(), serviceLocator.GetInstance<SettingsFile>());
            Assert.NotNull(serviceLocator.GetInstance<Oblatix.CyveTor.Common.ErrorReports.ErrorReportSender>());
            Assert.IsType<ApplicationController>(serviceLocator.GetInstance<Oblatix.CyveTor.Client.Main.Logic.IApplicationController>());
            Assert.NotNull(serviceLocator.GetInstance<SqliteDatabaseProvider>());
            Assert.Same(serviceLocator.GetInstance<ServerSynchronizationService>(), serviceLocator.GetInstance<ServerSynchronizationService>());

            var registry = serviceLocator.GetInstance<IStartupServiceRegistry>();
            registry.AddWindowsClientUiServices();
            // AddWindowsClientUiServices registers only ApplicationControllerStartupService.
            Assert.Equal(new[] { typeof(ApplicationControllerStartupService) }, registry.Services);

            // The UI's startup service needs WPF; the controller's own services are started alone.
            var bare = Start("<CyveTorSettings><LocalSettingsFolder Path=\"" + Path.Combine(folder, "Local2") + "\" /></CyveTorSettings>").Item3;
            var controller = bare.GetInstance<CyveTor.Client.ApplicationControlling.IApplicationController>();
            // A second RunAsync also returns true, and the registry below still lists each service
            // once.
            Assert.True(await controller.RunAsync(new string[0]));
            Assert.True(await controller.RunAsync(new string[0]));
            Assert.Equal(new[] { typeof(DatabaseUpdateStartupService), typeof(ServerSynchronizationStartupService) }, bare.GetInstance<IStartupServiceRegistry>().Services);
            // No DataFolder is given, and the database files are created under the local settings
            // folder's Data.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "Local2", "Data")));
            await controller.ExitAsync();
        }

        [Fact]
        public async Task UpdaterLockIsHeldUntilDisposedAndWaitingCanBeCancelled()
        {
            var first = new MutexGlobalAppSettingsUpdaterLock(folder);
            // The trailing separator still names the same lock, so second waits on first.
            var second = new MutexGlobalAppSettingsUpdaterLock(folder + Path.DirectorySeparatorChar);

            var held = await first.AcquireAsync(CancellationToken.None);
            var waiting = second.AcquireAsync(CancellationToken.None);
            // The wait is still pending after 300 ms while first holds the lock.
            Assert.NotSame(waiting, await Task.WhenAny(waiting, Task.Delay(300)));
            // A wait that is cancelled after 200 ms throws rather than blocking.
            using (var cancellation = new CancellationTokenSource(200))
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second.AcquireAsync(cancellation.Token));

            held.Dispose();
            (await waiting.WithTimeout()).Dispose();
        }
    }

    /// <summary>
    /// Mono has no WPF, and its Assembly.GetTypes fails for the whole assembly when one type derives
    /// from a WPF type; this hands the module scan the types that load, as a loader with WPF would.
    /// </summary>
    internal sealed class LoadableTypesAssembly : Assembly
    {
        private readonly Assembly assembly;

        public LoadableTypesAssembly(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// DefinedTypes goes through GetTypes, so both views skip the types that fail to load.
        /// </summary>
        public override IEnumerable<TypeInfo> DefinedTypes => GetTypes().Select(t => t.GetTypeInfo());
        public override string FullName => assembly.FullName;
        public override AssemblyName GetName() => assembly.GetName();
        /// <summary>
        /// Two wrappers of the same assembly are equal, so the scan treats them as one assembly.
        /// </summary>
        public override bool Equals(object o) => o is LoadableTypesAssembly other && other.assembly == assembly;
        public override int GetHashCode() => assembly.GetHashCode();

        public override Type[] GetTypes()
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Types holds null in place of each type that failed to load.
                return exception.Types.Where(t => t != null).ToArray();
            }
        }
    }

    internal static class TaskTimeout
    {
        public static async Task<T> WithTimeout<T>(this Task<T> task)
        {
            // Fails after 5 seconds instead of hanging. Awaiting task again returns its result or
            // rethrows its exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }
    }
}
