using System;
using System.Diagnostics;
using System.IO;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Logging
{
    public static partial class ApplicationLog
    {
        private const string ListenerName = "ApplicationLog";
        private static readonly object Sync = new object();
        private static TextWriterTraceListener listener;
        private static IGlobalAppSettingsSnapshot appSettings;
        /// <summary>
        /// Warning until set: errors and warnings reach the file, information does not.
        /// </summary>
        private static LogEntryType loggingLevel = LogEntryType.Warning;

        /// <summary>
        /// The least important kind of entry the log file takes.
        /// </summary>
        public static LogEntryType LoggingLevel
        {
            get { return loggingLevel; }
            set
            {
                // Same lock as Initialize, so the filter lands on the listener in use.
                lock (Sync)
                {
                    loggingLevel = value;
                    if (listener != null)
                        listener.Filter = new EventTypeFilter(ToSourceLevels(value));
                }
            }
        }

        /// <summary>
        /// Writes the log to the file from now on, in place of a file given before.
        /// </summary>
        public static void Initialize(IGlobalAppSettingsSnapshot globalAppSettings, string logFilePath)
        {
            lock (Sync)
            {
                appSettings = globalAppSettings;
                // GetFullPath gives a bare file name a folder; GetDirectoryName alone would return
                // an empty path, which CreateDirectory rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFilePath)));
                if (listener != null)
                {
                    // Removing and disposing the old listener closes its file and stops entries
                    // going to both files.
                    Trace.Listeners.Remove(listener);
                    listener.Dispose();
                }
                listener = new TextWriterTraceListener(logFilePath, ListenerName)
                {
                    Filter = new EventTypeFilter(ToSourceLevels(loggingLevel)),
                    TraceOutputOptions = TraceOptions.DateTime
                };
                Trace.Listeners.Add(listener);
                // Each entry reaches the file at once instead of waiting in the writer's buffer.
                Trace.AutoFlush = true;
            }
        }

        /// <summary>
        /// Writes what the application runs as and on.
        /// </summary>
        public static void WriteStartupInfo()
        {
            var process = Process.GetCurrentProcess();
            var systemInfo = SystemInfo.Current;
            var info = "Started " + AppDomain.CurrentDomain.FriendlyName
                + " version " + systemInfo.ApplicationVersion
                + " on " + systemInfo.OperatingSystem + " " + systemInfo.OperatingSystemVersion
                + ", process " + process.Id + ", CLR " + Environment.Version
                + ", logging level " + LoggingLevel;
            if (appSettings != null)
                info += ", data in " + appSettings.TimelineDataPath;
            // Written whatever the logging level, so every log file tells what wrote it.
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + info);
        }

        /// <summary>
        /// Each level also lets more severe entries through; any other value logs everything.
        /// </summary>
        private static SourceLevels ToSourceLevels(LogEntryType level)
        {
            switch (level)
            {
                case LogEntryType.Error:
                    return SourceLevels.Error;
                case LogEntryType.Warning:
                    return SourceLevels.Warning;
                case LogEntryType.Info:
                    return SourceLevels.Information;
                default:
                    return SourceLevels.Verbose;
            }
        }
    }
}
