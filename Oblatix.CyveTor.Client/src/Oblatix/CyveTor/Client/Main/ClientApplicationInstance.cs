using System;
using System.Threading;
using System.Windows;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Client.Main
{
    /// <summary>
    /// The running client: its main window, and the stop of the startup services when the
    /// application exits.
    /// </summary>
    public class ClientApplicationInstance
    {
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);
        private readonly StartupServiceController startupServiceController;

        public ClientApplicationInstance(StartupServiceController startupServiceController)
        {
            this.startupServiceController = startupServiceController;
        }

        public void Run()
        {
            var application = Application.Current;
            // Closing the main window shuts the application down, which raises Exit.
            application.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Exit blocks until the startup services' stop completes, passing a ten-second
            // timeout.
            application.Exit += (sender, e) => startupServiceController.StopAsync(StopTimeout, CancellationToken.None).Wait();

            var window = new Window
            {
                Title = "CyveTor",
                Width = 800,
                Height = 600,
                Content = new ViewControl()
            };
            application.MainWindow = window;
            window.Show();
        }
    }
}
