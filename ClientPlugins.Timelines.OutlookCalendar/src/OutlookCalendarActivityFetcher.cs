/*
 * Enumerates a timeline's calendar events one day at a time, newest day first, yielding them
 * lazily. Each day is fetched with its own OutlookCalendarImporter.GetEvents call. The injected
 * factory creates the Group and Activity entities for that timeline.
 */
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using System.Collections;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;


        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Walks backwards, inclusive at both ends; for example endDate 5 and startDate 3 fetch
            // days 5, 4, 3, and startDate greater than endDate yields nothing.
            for (var date = endDate; date >= startDate; date--)
            {
                // Because this is an iterator, a timeline that is not an OutlookCalendarTimeline
                // throws InvalidCastException only once enumeration begins, not when Enumerate is
                // called.
                var outlookTimeline = (OutlookCalendarTimeline)timeline;
                // Each call covers the span from date to the next day value, so every event
                // request spans a single day.
                var activities = OutlookCalendarImporter.GetEvents(outlookTimeline.OutlookCalendars, outlookTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookTimeline), () => timelineEntityFactory.Create<Activity>(outlookTimeline), date.ToDate(), (date + 1).ToDate());
                foreach (var activity in activities)
                {
                    yield return activity;
                }
            }
        }

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }
    }
}
