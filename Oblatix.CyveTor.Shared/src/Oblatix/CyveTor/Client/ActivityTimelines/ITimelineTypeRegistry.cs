using System;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// Where plug-ins register their timeline types and the factories of their timelines and activities, under the
    /// type name.
    /// </summary>
    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);

        void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline;

        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity;
    }
}
