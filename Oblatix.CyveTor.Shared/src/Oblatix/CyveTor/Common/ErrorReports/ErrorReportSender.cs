using System;
using System.IO;
using System.Text;
using Oblatix.CyveTor.Client.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Common.ErrorReports
{
    /// <summary>
    /// Hands on reports of errors the application did not handle. No report server is named in the
    /// code, so a report is written as a file to ErrorReports in the logs folder.
    /// </summary>
    public class ErrorReportSender
    {
        private readonly ApplicationSettings applicationSettings;

        public ErrorReportSender(ApplicationSettings applicationSettings)
        {
            this.applicationSettings = applicationSettings;
        }

        public string ReportsFolder => Path.Combine(applicationSettings.LogsFolder, "ErrorReports");

        /// <summary>
        /// Writes the report and returns its file.
        /// </summary>
        public string Send(Exception exception)
        {
            var systemInfo = SystemInfo.Current;
            var report = new StringBuilder()
                .AppendLine("Time: " + DateTimeOffset.Now.ToString("o"))
                .AppendLine("Application: " + systemInfo.ApplicationVersion)
                .AppendLine("System: " + systemInfo.OperatingSystem + " " + systemInfo.OperatingSystemVersion)
                .AppendLine()
                .AppendLine(exception?.ToString() ?? "(no exception)");

            Directory.CreateDirectory(ReportsFolder);
            var filePath = Path.Combine(ReportsFolder, "ErrorReport-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
            File.WriteAllText(filePath, report.ToString());
            ApplicationLog.WriteInfo("Error report written to " + filePath);
            return filePath;
        }
    }
}
