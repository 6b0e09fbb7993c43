using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Client.AppSettings
{
    /// <summary>
    /// The settings CyveTorSettings.xml gives, under the keys of the global app settings: the data
    /// folder as TimelineDataPath, and the server (with its password unprotected) as Server.
    /// </summary>
    public class LegacySettingsSource : IDynamicSettingsSource
    {
        /// <summary>
        /// The key the client reads its server from (CyveTor.Client.Synchronization.SettingsServerExtensions).
        /// </summary>
        public const string ServerSettingKey = "Server";

        public LegacySettingsSource(ApplicationSettings applicationSettings, IPasswordEncryptor pw)
        {
            var settings = new DynamicSettings()
                .With(nameof(IGlobalAppSettingsSnapshot.TimelineDataPath), applicationSettings.DataFolder);

            var server = applicationSettings.CyveTorSettings.Server;
            if (!string.IsNullOrEmpty(server?.Url))
            {
                settings = settings.With(ServerSettingKey, new JObject
                {
                    ["id"] = server.Id ?? "",
                    ["url"] = server.Url,
                    ["username"] = server.Username,
                    ["password"] = string.IsNullOrEmpty(server.Password) ? null : pw.Decrypt(server.Password)
                });
            }
            Settings = settings;
        }

        public DynamicSettings Settings { get; }
    }
}
