using System;
using System.Windows;
using System.Windows.Threading;

namespace Oblatix.CyveTor.Client.Main.Logic
{
    /// <summary>
    /// Shuts the client down from any thread, on the UI thread it was initialized for. Until it is
    /// initialized, the application shuts down WPF itself.
    /// </summary>
    public class ApplicationController : IApplicationController
    {
        private Dispatcher dispatcher;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Takes the application's dispatcher; callable from any thread.
        /// </summary>
        public void Initialize()
        {
            dispatcher = Application.Current.Dispatcher;
            IsInitialized = true;
        }

        public void ShutdownApplication()
        {
            var uiDispatcher = dispatcher ?? Application.Current?.Dispatcher;
            if (uiDispatcher == null)
                return;

            if (uiDispatcher.CheckAccess())
                Application.Current?.Shutdown();
            else
                uiDispatcher.BeginInvoke(new Action(() => Application.Current?.Shutdown()));
        }
    }
}
