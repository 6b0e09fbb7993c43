namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string TimelineDataPath { get; }
    }
}
