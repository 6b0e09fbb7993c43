using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The merged settings of GlobalAppSettings at the moment GetSnapshot was called.
    /// </summary>
    internal class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        private readonly Dictionary<string, object> settings;

        public GlobalAppSettingsSnapshot(Dictionary<string, object> settings)
        {
            this.settings = settings;
        }

        public string TimelineDataPath => Get<string>(nameof(TimelineDataPath));

        public T Get<T>(string key)
        {
            // A missing key gives default(T); a present one is converted to T.
            return settings.TryGetValue(key, out var value) ? SettingsConverter.Convert<T>(value) : default(T);
        }
    }
}
