/*
 * Loads day-view data for Google Calendar timelines on a background task, fetching each timeline's
 * events over the requested time range. Each timeline is reported separately through the
 * completion callback. A failure for one timeline is reported with a null result and the loop
 * moves on to the next. A failure outside that per-timeline step reports all timelines with null
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        /// <summary>
        /// Returns at once, and onLoadComplete runs on a thread-pool thread, possibly several
        /// times, once per timeline. The dictionary's timestamp values are never read, only its
        /// keys.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // Captured by the factory lambdas, so the groups and activities the
                        // importer creates belong to this timeline.
                        var myTimeline = timeline;

                        try
                        {
                            // Wraps a single timeline's events in a one-entry dictionary, with an
                            // empty folder array and null as the result's third argument.
                            onLoadComplete(new[] {myTimeline}.ToDictionary(x => x,
                                x =>
                                    new DayViewLoadResult(_googleCalendarImporter.GetEvents(
                                        ((GoogleCalendarTimeline) x).CalendarKey,
                                        () => _timelineEntityFactory.Create<Group>(myTimeline),
                                        () => _timelineEntityFactory.Create<Activity>(myTimeline),
                                        ((GoogleCalendarTimeline) x).CalendarsToShow,
                                        fromLocalTime, toLocalTime), new Folder[0], null)),
                                null);
                        }
                        catch (Exception e)
                        {
                            // Catching here keeps the remaining timelines loading after one of
                            // them fails.
                            onLoadComplete(new[] {myTimeline}.ToDictionary(x => x, _ => (DayViewLoadResult) null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached only when something outside the inner try throws, such as a callback
                    // thrown from the inner catch. Every timeline is then reported with null.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(x => x, _ => (DayViewLoadResult) null), e);
                }
            });
        }
    }
}
