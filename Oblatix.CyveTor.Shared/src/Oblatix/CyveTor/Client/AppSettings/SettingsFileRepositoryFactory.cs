namespace Oblatix.CyveTor.Client.AppSettings
{
    public static class SettingsFileRepositoryFactory
    {
        /// <summary>
        /// Creates a repository over the given settings file.
        /// </summary>
        public static SettingsFileRepository Create(string filePath)
        {
            return new SettingsFileRepository(filePath);
        }
    }
}
