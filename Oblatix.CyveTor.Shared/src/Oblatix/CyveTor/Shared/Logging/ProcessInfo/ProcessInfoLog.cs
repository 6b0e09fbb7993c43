using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Logging.ProcessInfo
{
    /// <summary>
    /// A log of the application process's use of the machine: a line when it is initialized and
    /// then one each interval (the setting "log.processInfoIntervalMinutes", 10 minutes when unset).
    /// </summary>
    public static class ProcessInfoLog
    {
        public const string IntervalSettingKey = "log.processInfoIntervalMinutes";
        private static readonly object Sync = new object();
        private static string filePath;
        private static Timer timer;

        public static void Initialize(IGlobalAppSettingsSnapshot globalAppSettings, string logFilePath)
        {
            // A setting of 0 makes a period of zero, which disables repeats: only the first line
            // is written.
            var minutes = globalAppSettings.Get<int?>(IntervalSettingKey) ?? 10;
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFilePath)));
                filePath = logFilePath;
                // Stops the previous timer, else two would write.
                timer?.Dispose();
                var interval = TimeSpan.FromMinutes(minutes);
                // Due time zero: the first line is written at once on a pool thread.
                timer = new Timer(_ => Write(), null, TimeSpan.Zero, interval);
            }
        }

        private static void Write()
        {
            // An exception escaping a timer callback ends the process, so it is logged instead.
            try
            {
                var process = Process.GetCurrentProcess();
                var line = string.Format("{0:s} process {1} ({2}): working set {3} KB, private {4} KB, threads {5}, handles {6}, processor time {7}",
                    DateTime.Now, process.Id, process.ProcessName, process.WorkingSet64 / 1024, process.PrivateMemorySize64 / 1024,
                    process.Threads.Count, process.HandleCount, process.TotalProcessorTime);
                // Same lock as Initialize, so the path and the file do not change mid-write.
                lock (Sync)
                    File.AppendAllText(filePath, line + Environment.NewLine);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }
    }
}
