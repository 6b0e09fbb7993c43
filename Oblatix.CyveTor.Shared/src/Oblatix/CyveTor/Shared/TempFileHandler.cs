using System.IO;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Places temporary files in the temp folder of the data folder.
    /// </summary>
    public class TempFileHandler
    {
        private readonly string _tempDirectory;

        public TempFileHandler(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            _tempDirectory = appSettingsSnapshot.TempDir();
        }

        /// <summary>
        /// The path in the temp folder with the file name of the given path.
        /// </summary>
        public string GetFullPath(string path)
        {
            return Path.Combine(_tempDirectory, Path.GetFileName(path));
        }

        public void EnsureTempDirectoryExists()
        {
            Directory.CreateDirectory(_tempDirectory);
        }
    }
}
