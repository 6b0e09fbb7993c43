/*
 * Loads Exchange calendar activities for a set of timelines on a background task and reports them
 * through a callback. Each timeline is fetched on its own over the same fromLocalTime..toLocalTime
 * range. onLoadComplete is called once per timeline with a one-entry dictionary, so results arrive
 * one at a time rather than together. A failure for one timeline is reported with a null result
 * and its exception, and the loop moves on to the next timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly IPasswordEncryptor passwordEncryptor;

        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            IPasswordEncryptor passwordEncryptor)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.passwordEncryptor = passwordEncryptor;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete is invoked on a thread-pool thread
            // rather than on the caller's thread.
            Task.Run(() =>
            {
                // This outer handler catches anything thrown outside the per-timeline handlers. It
                // then reports null for every timeline key, including keys already reported.
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;

                            var activities = ExchangeCalendarImporter.GetEvents(
                                exchangeCalendarTimeline.Username,
                                exchangeCalendarTimeline.EncryptedPassword,
                                () => this.timelineEntityFactory.Create<Group>(timeline),
                                () => this.timelineEntityFactory.Create<Activity>(timeline),
                                fromLocalTime,
                                toLocalTime,
                                this.passwordEncryptor.Decrypt);

                            // Each successful timeline is reported with its activities, an empty
                            // folder array and no exception.
                            onLoadComplete(
                                new []{ timeline }.ToDictionary(t => t, t => new DayViewLoadResult(activities, new Folder[0], null)),
                                null);
                        }
                        catch (Exception loadException)
                        {
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null),
                                loadException);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // There was an exception that we do not know limits.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null),
                        exception);
                }
            });
        }
    }
}
