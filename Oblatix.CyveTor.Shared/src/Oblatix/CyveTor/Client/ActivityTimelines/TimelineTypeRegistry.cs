using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// Keeps the timeline types the plug-ins register and creates their timelines, groups and activities.
    /// </summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, TimelineType> timelineTypes = new Dictionary<string, TimelineType>();
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, Func<Activity>> activityFactories = new Dictionary<string, Func<Activity>>();

        public IEnumerable<TimelineType> TimelineTypes => timelineTypes.Values;

        public void RegisterTimelineType(TimelineType timelineType)
        {
            // A later registration under the same name replaces the earlier one.
            timelineTypes[timelineType.Name] = timelineType;
        }

        public void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline
        {
            // Func<T> is stored as Func<Timeline> through delegate covariance, which the Timeline
            // constraint permits.
            timelineFactories[typeName] = createTimeline;
        }

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity
        {
            activityFactories[typeName] = createActivity;
        }

        /// <summary>
        /// An unregistered type name throws. The display name is set after the factory has built
        /// the timeline.
        /// </summary>
        public Timeline Create(string typeName, string name)
        {
            Func<Timeline> createTimeline;
            if (!timelineFactories.TryGetValue(typeName, out createTimeline))
                throw new KeyNotFoundException("No timeline type is registered as " + typeName);
            var timeline = createTimeline();
            timeline.DisplayName = name;
            return timeline;
        }

        /// <summary>
        /// Groups are plain groups; activities are of the kind registered for the timeline's type.
        /// </summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            // A Group is made without reading the timeline, so only activities depend on its type
            // name.
            if (typeof(T) == typeof(Group))
                return (T)(object)new Group();
            Func<Activity> createActivity;
            if (!activityFactories.TryGetValue(timeline.TypeName, out createActivity))
                throw new KeyNotFoundException("No activity kind is registered for " + timeline.TypeName);
            // The cast throws InvalidCastException when T is not compatible with the registered
            // activity kind.
            return (T)(object)createActivity();
        }
    }
}
