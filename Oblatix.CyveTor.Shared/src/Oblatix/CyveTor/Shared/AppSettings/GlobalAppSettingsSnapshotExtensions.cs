using System.IO;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>
        /// The folder for temporary files: "Temp" in the data folder, created when missing.
        /// </summary>
        public static string TempDir(this IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            var tempDir = Path.Combine(appSettingsSnapshot.TimelineDataPath, "Temp");
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }
    }
}
