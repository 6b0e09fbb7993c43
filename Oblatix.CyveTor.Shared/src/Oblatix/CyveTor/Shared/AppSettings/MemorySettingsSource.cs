namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Settings held in memory.
    /// </summary>
    public class MemorySettingsSource : IDynamicSettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Only derived classes can replace the settings.
        /// </summary>
        public DynamicSettings Settings { get; protected set; }
    }
}
