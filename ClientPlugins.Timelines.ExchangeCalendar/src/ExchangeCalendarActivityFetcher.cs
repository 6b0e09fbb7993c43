/*
 * Streams the activities of one Exchange calendar timeline over a range of day numbers. Each day
 * is fetched separately through ExchangeCalendarImporter, using the timeline's stored username and
 * encrypted password. Groups and activities come from the injected entity factory, and the
 * injected encryptor decrypts the password inside the importer.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly IPasswordEncryptor passwordEncryptor;

        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            IPasswordEncryptor passwordEncryptor)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.passwordEncryptor = passwordEncryptor;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Because the method is an iterator, this cast and every fetch run only once the
            // caller starts enumerating. A timeline of another type therefore fails at the first
            // MoveNext, not at the call.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;

            // Both ends are inclusive local days, read one day at a time from the latest day back,
            // so all-day meetings fill their own day only.
            for (var date = endDate; date >= startDate; date--)
            {
                // Each day costs one service round trip, spanning date.ToDate() to one day later.
                // For example, with startDate 5 and endDate 7, days 7, 6 and 5 are fetched in that
                // order.
                var calendarItems = ExchangeCalendarImporter.GetEvents(
                    exchangeCalendarTimeline.Username,
                    exchangeCalendarTimeline.EncryptedPassword,
                    () => this.timelineEntityFactory.Create<Group>(timeline),
                    () => this.timelineEntityFactory.Create<Activity>(timeline),
                    date.ToDate(),
                    date.ToDate().AddDays(1),
                    this.passwordEncryptor.Decrypt);

                foreach (var activity in calendarItems)
                {
                    yield return activity;
                }
            }
        }
    }
}
