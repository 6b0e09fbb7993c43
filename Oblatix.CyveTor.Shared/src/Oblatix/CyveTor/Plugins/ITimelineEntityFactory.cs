using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Plugins
{
    /// <summary>
    /// Creates the groups and activities of a timeline, of the kinds its plug-in registered.
    /// </summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}
