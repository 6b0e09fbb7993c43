using System.IO;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>
        /// The folder for temporary files: "Temp" in the data folder.
        /// </summary>
        public static string TempDir(this IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            return Path.Combine(appSettingsSnapshot.TimelineDataPath, "Temp");
        }
    }
}
