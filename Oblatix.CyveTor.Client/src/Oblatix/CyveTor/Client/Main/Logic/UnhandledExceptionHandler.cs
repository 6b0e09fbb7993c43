using System;
using System.Windows;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Common.ErrorReports;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Client.Main.Logic
{
    public static class UnhandledExceptionHandler
    {
        /// <summary>
        /// Logs the error, saves the local settings, writes an error report and tells the user.
        /// The error counts as handled, and the client goes on, only once the client runs (it has
        /// its controller); a null exception is not handled.
        /// </summary>
        public static bool Handle(Exception exception, IApplicationController applicationController,
            ErrorReportSender errorReportSender, SettingsFile settingsFile, bool waitForUser)
        {
            if (exception == null)
                return false;

            ApplicationLog.WriteError(exception);
            string reportFile = null;
            try
            {
                settingsFile?.Save();
                reportFile = errorReportSender?.Send(exception);
            }
            catch (Exception handlerException)
            {
                ApplicationLog.WriteError(handlerException);
            }

            var message = "An unexpected error occurred:\n\n" + exception.Message
                + (reportFile == null ? "" : "\n\nThe error report is in " + reportFile);
            if (waitForUser || Application.Current == null)
                MessageBox.Show(message, "CyveTor", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    MessageBox.Show(message, "CyveTor", MessageBoxButton.OK, MessageBoxImage.Error)));

            return applicationController != null;
        }
    }
}
