namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class DynamicSettingsUpdater
    {
        /// <summary>
        /// The settings with the value set under the key; the given settings stay unchanged.
        /// </summary>
        public static DynamicSettings Set(DynamicSettings settings, string key, object value)
        {
            return settings.With(key, value);
        }
    }
}
