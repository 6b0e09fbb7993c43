namespace Shared.Storage.Timelines
{
    /// <summary>
    /// How a timeline's copies are kept up to date: by exchanging its changes.
    /// </summary>
    public enum TimelineUpdateProtocol
    {
        Changes
    }
}
