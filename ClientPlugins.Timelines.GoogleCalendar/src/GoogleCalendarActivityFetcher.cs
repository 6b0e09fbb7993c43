/*
 * Supplies a timeline's activities by asking GoogleCalendarImporter for events one day at a time,
 * newest day first. Because the method uses yield, no events are fetched until the caller starts
 * enumerating.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            bool matchAdditionalData)
        {
            // Counts down from endDate to startDate inclusive, so later days come first, and
            // nothing is yielded when startDate exceeds endDate. For example, startDate 3 and
            // endDate 5 queries days 5, 4 and 3.
            for (var date = endDate; date >= startDate; date--)
            {
                // Each query spans one day from the converted date. The cast throws if the
                // timeline is not a GoogleCalendarTimeline. ToArray fetches the whole day before
                // its first activity is yielded.
                foreach (
                    var activity in
                        _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline) timeline).CalendarKey,
                                () => _timelineEntityFactory.Create<Group>(timeline),
                                () => _timelineEntityFactory.Create<Activity>(timeline),
                                ((GoogleCalendarTimeline) timeline).CalendarsToShow, date.ToDate(), date.ToDate().AddDays(1))
                            .ToArray())
                {
                    yield return activity;
                }
            }
        }
    }
}
