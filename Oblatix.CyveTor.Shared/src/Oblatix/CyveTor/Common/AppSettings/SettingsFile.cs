/*
 * Exposes the local settings file of ApplicationSettings: its path, and a save of the
 * LocalSettings object that ApplicationSettings loaded.
 */
using Oblatix.CyveTor.Client.AppSettings;

namespace Oblatix.CyveTor.Common.AppSettings
{
    /// <summary>
    /// The file the client keeps its local settings in.
    /// </summary>
    public class SettingsFile
    {
        private readonly ApplicationSettings applicationSettings;

        public SettingsFile(ApplicationSettings applicationSettings)
        {
            this.applicationSettings = applicationSettings;
        }

        public string FilePath => applicationSettings.LocalSettingsFilePath;

        public void Save()
        {
            // Writes the current LocalSettings to a temporary file, which then replaces the old
            // file.
            applicationSettings.SaveLocalSettings();
        }
    }
}
