using System;
using System.Data;
using System.Linq;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Shared;
using Shared.Storage;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentCaching;
using Shared.Storage.DocumentDb;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;
using Shared.Storage.Sqlite.Sequences;
using Xunit;
using static CyveTor.Tests.Reporting.ReportingHost;

namespace CyveTor.Tests.Reporting
{
    public class ActivityReportTests
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private static readonly DateTime Day = new DateTime(2026, 3, 2);
        private static readonly ReportGroupType Type1 = (ReportGroupType)1;

        [Fact]
        public void SavedActivitiesGiveTimesTotalsAndTopGroupsSplitAtHoursAndMidnight()
        {
            // Times below fall on Day, with Word from 10:15 to 13:30 (11700 s) and Excel from
            // 23:30 to 00:30.
            using (var host = new ReportingHost())
            {
                var groups = new[] { Group(1, "Word", billable: true), Group(2, "Excel") };
                host.Reports.UpdateReportAsync(NewReport("p1", groups,
                    Activity(1, 1, Day.AddHours(10.25), Day.AddHours(13.5)),
                    Activity(2, 2, Day.AddHours(23.5), Day.AddHours(24.5))), None).Wait();

                var word = host.Reports.GetCommonGroupsAsync(Type1, new[] { "Word" }, None).Result.Single();
                Assert.True(word.IsBillable);
                // A duplicated name yields one group, not two.
                Assert.Equal(new[] { word.CommonId }, host.Reports.GetCommonGroupsAsync(Type1, new[] { "Word", "Word" }, None).Result.Select(g => g.CommonId));
                var excelId = host.Reports.GetCommonGroupIdsAsync(new[] { new ActivityReportCommonKey(1, ReportHelper.CreateKeyHash("Excel")) }, None).Result.Values.Single();

                var byDay = host.Reports.GetQueryTimesAsync(new[] { "p1" }, null, new Date(Day), new Date(Day.AddDays(1)), null, null, 0,
                    new QueryTimeColumn.Date(GroupByTime.Day, DayOfWeek.Monday, 0), None).Result;
                // Excel's hour is split at midnight into 1800 seconds on each day.
                Assert.Equal(new[] { (word.CommonId, Day, 11700), (excelId, Day, 1800), (excelId, Day.AddDays(1), 1800) },
                    byDay.Select(r => (r.CommonId, r.Date.Value, r.TotalSeconds)).OrderBy(r => r.Item1).ThenBy(r => r.Item2));

                var byHourOfDay = host.Reports.GetQueryTimesAsync(new[] { "p1" }, new[] { word.CommonId }, new Date(Day), new Date(Day), new[] { 10, 13 }, null, 0,
                    new QueryTimeColumn.HourOfDay(0), None).Result;
                // Only the requested hours 10 and 13 are returned. Hour 10 has 10:15 to 11:00
                // (2700 s) and hour 13 has 13:00 to 13:30 (1800 s).
                Assert.Equal(new[] { (10, 2700), (13, 1800) }, byHourOfDay.Select(r => (r.HourOfDay.Value, r.TotalSeconds)).OrderBy(r => r.Item1));

                var hours = new CommonReportingQueries().GetHourQueryByTable(new Date(Day), new Date(Day), false, 0);
                // For Day alone, 11700 + 1800 = 13500 s, which is 3.75 hours.
                Assert.Equal(3.75, host.Reports.GetGroupTotalHoursAsync(new[] { "p1" }, Type1, hours, null, null, 0, None).Result);
                Assert.Equal(new[] { word.CommonId }, host.Reports.GetTopGroupsTotalHoursByKeyAsync(new[] { "p1" }, Type1, 1, hours, null, null, 0, None).Result.Keys);
                Assert.Equal(13500, host.Reports.GetTotalSecondsByTimelinePublishKeysAsync(new[] { "p1" }, null, Type1, hours, null, null, 0, None).Result["p1"]);
                // Word covers hours 10 to 13 and Excel covers hour 23 on Day, making 5 timeline
                // hours.
                Assert.Equal(5, host.Reports.GetTotalSecondsByTimelineHourAsync(new[] { "p1" }, null, Type1, hours, None).Result.Length);
                Assert.Equal(1800, host.Reports.GetTotalSecondsByGroupDayAsync(new[] { "p1" }, new[] { excelId }, Type1, hours, GroupByTime.Day, DayOfWeek.Monday, null, 0, None).Result.Single().TotalSeconds);
            }
        }

        [Fact]
        public void TopGroupsAndTimesSumAllBatchesOfMoreThan100Timelines()
        {
            using (var host = new ReportingHost())
            {
                // 101 keys is one more than the 100-key batch size, so the queries below must
                // combine two batches.
                var keys = Enumerable.Range(1, 101).Select(i => "p" + i).ToArray();
                foreach (var key in keys.Take(100))
                    host.Reports.UpdateReportAsync(NewReport(key, new[] { Group(1, "X"), Group(2, "Y") },
                        Activity(1, 1, Day.AddHours(8), Day.AddHours(9)), Activity(2, 2, Day.AddHours(9), Day.AddHours(9.9))), None).Wait();
                // The last timeline adds 11 hours of Y. Y then totals 100 × 0.9 + 11 = 101 hours
                // against X's 100, so Y only wins if both batches are summed.
                host.Reports.UpdateReportAsync(NewReport(keys[100], new[] { Group(2, "Y") }, Activity(1, 2, Day, Day.AddHours(11))), None).Wait();

                var hours = new CommonReportingQueries().GetHourQueryByTable(new Date(Day), new Date(Day), false, 0);
                var top = host.Reports.GetTopGroupsTotalHoursByKeyAsync(keys, Type1, 1, hours, null, null, 0, None).Result.Single();
                Assert.Equal(101, top.Value, 6);

                var times = host.Reports.GetQueryTimesAsync(keys, null, new Date(Day), new Date(Day), null, null, 0, new QueryTimeColumn.TimelinePublishKey(), None).Result;
                Assert.Equal(101, times.Select(t => t.TimelinePublishKey).Distinct().Count());
                // Each of the first 100 timelines has 3600 + 3240 = 6840 s, and the last one has
                // 39600 s.
                Assert.Equal(100 * 6840 + 39600, times.Sum(t => t.TotalSeconds));
            }
        }

        [Fact]
        public void PublishKeysAreLookedUpForTheirOwnReportNameWhenAnotherNameSharesThem()
        {
            using (var host = new ReportingHost())
            {
                var c = host.Container;
                var reporting = new SqlReportingDatabase(new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                    c.Resolve<IObserver<ReportSaved>>(), c.Resolve<TimestampedDocumentWithAgeCache<SqlReport>>());
                var database = c.Resolve<ISqlDatabaseProvider>().GetDatabase(c.Resolve<SqliteActivityReportDatabaseProvider>().ConnectionInfo);
                // Two reports with different names share the publish key p1.
                var ids = new[] { "A", "B" }.Select(name =>
                {
                    using (var transaction = database.StartTransactionAsync(None).Result)
                    {
                        var report = reporting.UpdateReportAsync(transaction, new RandomSequence(1, 1), Day, "s", name, "p1", "t-p1", null, None).Result;
                        transaction.Commit();
                        return report.ReportId;
                    }
                }).ToArray();

                // Only the report named B may be returned, even though A has the same key.
                using (var connection = database.OpenConnectionAsync(None).Result)
                    Assert.Equal(new[] { ids[1] }, reporting.GetTimelinePublishKeysByReportIdsAsync(connection, "B", new[] { "p1" }, null, None).Result.Keys);
            }
        }

        [Fact]
        public void ASaveOnAStaleReportOrAMissingActivityIsRefusedAndChangesNothing()
        {
            using (var host = new ReportingHost())
            {
                var first = host.Reports.UpdateReportAsync(NewReport("p1", new[] { Group(1, "X") }, Activity(1, 1, Day, Day.AddHours(1))), None).Result;

                var stale = NewReport("p1", new ReportGroup[0], Activity(2, 1, Day, Day.AddHours(1)));
                // A timestamp that differs from the stored one marks the save as stale.
                stale.ReportUpdate.Timestamp = new RandomSequence(first.Timestamp.Sequence, first.Timestamp.RandomValue + 1);
                Assert.IsType<DBConcurrencyException>(Assert.Throws<AggregateException>(() => host.Reports.UpdateReportAsync(stale, None).Wait()).InnerException);

                var deleteMissing = NewReport("p1", new ReportGroup[0], Activity(3, 1, Day, Day.AddHours(1)));
                deleteMissing.ReportUpdate.Timestamp = first.Timestamp;
                // Deleting an activity that does not exist is refused just like a stale save.
                deleteMissing.DeleteActivityIds = new[] { 42 };
                Assert.IsType<DBConcurrencyException>(Assert.Throws<AggregateException>(() => host.Reports.UpdateReportAsync(deleteMissing, None).Wait()).InnerException);

                // Activities 2 and 3 are absent, and the timestamp is unchanged, so neither
                // refused save wrote anything.
                Assert.Equal(new[] { 1 }, host.Reports.GetActivitiesAsync("p1", new[] { 1, 2, 3 }, None).Result.Select(a => a.ActivityId));
                Assert.Equal(first.Timestamp, host.Reports.GetReportAsync("p1", None).Result.Timestamp);

                var longer = NewReport("p1", new ReportGroup[0]);
                longer.ReportUpdate.Timestamp = first.Timestamp;
                longer.CreateActivities = new ActivityReportActivity[0];
                longer.UpdateActivities = new[] { Activity(1, 1, Day, Day.AddHours(2)) };
                host.Reports.UpdateReportAsync(longer, None).Wait();
                Assert.Equal(Day.AddHours(2), host.Reports.GetActivitiesAsync("p1", new[] { 1 }, None).Result.Single().EndTime.DateTime);
                // The activity now runs from 00:00 to 02:00, so it has two hour rows.
                Assert.Equal(2L, host.Query("select count(*) from Ar_ActivityByHour where ActivityId = 1")[0][0]);
            }
        }

        [Fact]
        public void UpgradeTo24FillsTheHoursOfExistingActivities()
        {
            var dataPath = NewDataPath();
            using (var host = new ReportingHost(dataPath))
            {
                host.Reports.UpdateReportAsync(NewReport("p1", new[] { Group(1, "X") },
                    Activity(1, 1, Day.AddHours(10.25), Day.AddHours(13.5)), Activity(2, 1, Day.AddHours(23.5), Day.AddHours(24.5)),
                    Activity(3, 1, Day.AddHours(10.25), Day.AddHours(11))), None).Wait();
                host.Query("drop table Ar_ActivityByHour; update Registry set Value = '2.3.1.0' where RegistryKey = 'Database/ActivityReport/Version'");
                // Releases pooled connections so the next host opens the file afresh.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            }

            using (var host = new ReportingHost(dataPath))
            {
                // Rows are rebuilt from the saved activities. 10:15 to 13:30 covers four hours,
                // and the activity crossing midnight gets one hour on each day.
                var hours = host.Query("select ActivityId, Hour from Ar_ActivityByHour order by ActivityId, Hour").Select(r => $"{r[0]} {r[1]}");
                Assert.Equal(new[]
                {
                    "1 2026-03-02 10:00:00", "1 2026-03-02 11:00:00", "1 2026-03-02 12:00:00", "1 2026-03-02 13:00:00",
                    "2 2026-03-02 23:00:00", "2 2026-03-03 00:00:00", "3 2026-03-02 10:00:00",
                }, hours);
                Assert.Equal("2.4.0.0", host.Query("select Value from Registry where RegistryKey = 'Database/ActivityReport/Version'")[0][0]);
            }
        }
    }
}
