using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>
    /// Creates a new timeline of a registered type, with the given title.
    /// </summary>
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string name);
    }
}
