namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string TimelineDataPath { get; }

        /// <summary>
        /// The value stored under the key, converted to T; default(T) when no source holds the key.
        /// </summary>
        T Get<T>(string key);
    }
}
