using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Client.Synchronization {
    public static class SettingsServerExtensions {
        /// <summary>
        /// The setting that holds the server the client synchronizes with (its address, login and timelines).
        /// </summary>
        public const string ServerSettingKey = "Server";

        /// <summary>
        /// The configured server, or null.
        /// </summary>
        public static SettingsServer GetServer(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<SettingsServer>(ServerSettingKey);
    }
}
