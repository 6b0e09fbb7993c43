namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// One place the global app settings are read from.
    /// </summary>
    public interface IDynamicSettingsSource
    {
        DynamicSettings Settings { get; }
    }
}
