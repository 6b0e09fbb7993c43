using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator
{
    /// <summary>
    /// The serializer settings the migrator reads the old database's JSON documents with.
    /// </summary>
    public static class JsonSettingsProvider
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings();

        public static JsonSerializerSettings GetSettings()
        {
            return Settings;
        }
    }
}
