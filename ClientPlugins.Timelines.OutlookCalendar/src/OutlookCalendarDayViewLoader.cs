/*
 * Loads events for each requested timeline on a thread-pool task and calls onLoadComplete once per
 * timeline rather than once for the whole set. Only the dictionary keys are read. A successful
 * timeline is reported with its events, an empty folder array and a null exception. A failing one
 * is logged and reported with a null result and its exception, and the loop moves on to the next.
 * BeginLoad returns before any loading happens.
 */
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;


        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work and every onLoadComplete call run on a thread-pool thread, not on the
            // caller's thread.
            Task.Run(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var outlookTimeline = (OutlookCalendarTimeline)timeline;
                            // The from/to window is passed straight to GetEvents, unlike the
                            // fetcher's day-by-day requests.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookTimeline.OutlookCalendars, outlookTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookTimeline), () => timelineEntityFactory.Create<Activity>(outlookTimeline), fromLocalTime, toLocalTime), new Folder[] { }, null)), null);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            // The failure is kept to this timeline, so the remaining timelines are
                            // still loaded and reported.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    // This is reached by failures outside the per-timeline catch, such as an
                    // exception thrown by onLoadComplete inside it. Every key is then reported
                    // with a null result, including timelines already reported successfully.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
