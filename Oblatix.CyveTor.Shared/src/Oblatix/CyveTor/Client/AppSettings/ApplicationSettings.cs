using System;
using System.IO;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.UserSettings.Dto;

namespace Oblatix.CyveTor.Client.AppSettings
{
    /// <summary>
    /// Where the client keeps its files, and the local settings of this computer's user. The
    /// folders come from CyveTorSettings.xml; by default the local settings folder is CyveTor in
    /// the user's local application data, with the logs and the data beside the settings.
    /// </summary>
    public class ApplicationSettings
    {
        public const string LocalSettingsFileName = "LocalSettings.xml";
        private readonly SettingsFileRepository localSettingsRepository;

        public ApplicationSettings(StartupArguments startupArguments, CyveTorSettings cyveTorSettings,
            Func<string, SettingsFileRepository> settingsFileRepositoryFactory)
        {
            StartupArguments = startupArguments;
            CyveTorSettings = cyveTorSettings;
            LocalSettingsFolder = cyveTorSettings.LocalSettingsFolder
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor");
            LogsFolder = Path.Combine(LocalSettingsFolder, "Logs");
            DataFolder = cyveTorSettings.DataFolder ?? Path.Combine(LocalSettingsFolder, "Data");
            Directory.CreateDirectory(LocalSettingsFolder);
            Directory.CreateDirectory(LogsFolder);

            localSettingsRepository = settingsFileRepositoryFactory(Path.Combine(LocalSettingsFolder, LocalSettingsFileName));
            LocalSettings = localSettingsRepository.Load<LocalSettings>();
        }

        public StartupArguments StartupArguments { get; }

        public CyveTorSettings CyveTorSettings { get; }

        public string LocalSettingsFolder { get; }

        public string LogsFolder { get; }

        /// <summary>
        /// The folder of the timeline data.
        /// </summary>
        public string DataFolder { get; }

        public LocalSettings LocalSettings { get; }

        public string LocalSettingsFilePath => localSettingsRepository.FilePath;

        public bool HardwareAccelerationDisabled => LocalSettings.HardwareAccelerationDisabled;

        public void SaveLocalSettings()
        {
            localSettingsRepository.Save(LocalSettings);
        }
    }
}
