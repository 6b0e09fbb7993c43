using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Xunit;

namespace CyveTor.Tests.Migrator.Source
{
    public class SourceDatabaseReaderTests : IDisposable
    {
        // A quote and a semicolon: the reader's connection string must carry them to the database intact.
        private const string Password = "pa\"ss;word";
        /// <summary>
        /// The file name is unique per test instance. Dispose deletes only this file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "old-" + Guid.NewGuid().ToString("N") + ".sdf");
        // The tables of other old schema generations that the Tag readers read.
        private const string TagTables = @"
                CREATE TABLE Tag (Id int, Path nvarchar(200), IdleGapMax int, FolderSampleLength int, State int, Serialized ntext);
                CREATE TABLE TagTag (TagId int, ChildId int);
                CREATE TABLE Activity (TagId int, StartTimeStamp datetime, EndTimeStamp datetime, TrackableType int, Revision int);
                CREATE TABLE TagCategory (TagId int, CategoryId int, [Primary] int, TrackableDate datetime);
                CREATE TABLE Category (Id int, Name nvarchar(200), TrackableDate datetime);
                INSERT INTO Tag VALUES (10, 'a', 5, 6, 0, '{""ID"":10}'), (20, 'b', 5, 6, 0, '{""ID"":20}');
                INSERT INTO TagTag VALUES (1, 10), (5, 10), (3, 20);
                INSERT INTO Activity VALUES (10, '2020-01-06 09:00:00', '2020-01-06 10:00:00', 1, 1), (10, '2020-01-07 09:00:00', '2020-01-07 09:30:00', 1, 1);
                INSERT INTO TagCategory VALUES (10, 1, 1, '2020-01-01 00:00:00');
                INSERT INTO Category VALUES (1, 'Work', '2020-01-01 00:00:00');";
        private readonly SourceDatabaseReader reader;
        private readonly CancellationToken none = CancellationToken.None;

        public SourceDatabaseReaderTests()
        {
            // Builds the old database with its usual tables plus the Tag tables from the other
            // schema generations.
            OldDatabase.Create(path, Password, TagTables);
            reader = new SourceDatabaseReader(path, Password);
        }

        public void Dispose() => File.Delete(path);

        [Fact]
        public void WrongPasswordIsRefusedAndTheRightOneOpens()
        {
            // Passes silently with the right password; this is the baseline for the two refusals
            // below.
            reader.AssertPassword(none);
            Assert.ThrowsAny<DbException>(() => new SourceDatabaseReader(path, "wrong").AssertPassword(none));
            // A null password is refused in the same way as a wrong one.
            Assert.ThrowsAny<DbException>(() => new SourceDatabaseReader(path, null).AssertPassword(none));
        }

        [Fact]
        public void MissingFileIsNotCreated()
        {
            // Opening a missing path must fail rather than quietly create an empty database there.
            Assert.ThrowsAny<DbException>(() => new SourceDatabaseReader(path + ".missing", Password).AssertPassword(none));
            Assert.False(File.Exists(path + ".missing"));
        }

        [Fact]
        public void TimelinesFoldersAndGroupListsHoldTheirRows()
        {
            var timelines = reader.GetTimelines(none).ToArray();
            // Timelines come back ordered by Id.
            Assert.Equal(new[] { 1, 2 }, timelines.Select(x => x.Id));
            Assert.Equal(("Work", "cat-work", "cat-work", true, 52, 2), (timelines[0].Name, timelines[0].TimelineKey, timelines[0].CategoryFieldName, timelines[0].IsDefaultTimeline, timelines[0].KeepDataForWeeks, timelines[0].SyncMode));
            Assert.Equal(new DateTime(2020, 1, 6, 9, 0, 0), timelines[0].LastModifiedAt);
            // A timeline with no modification time in the source reads as null, not as a default
            // date.
            Assert.Null(timelines[1].LastModifiedAt);

            var folders = reader.GetFolders(1, none).ToArray();
            Assert.Equal(new[] { "f-child", "f-root" }, folders.Select(x => x.Key));
            Assert.Equal(("Child", "f-root", 1), (folders[0].Name, folders[0].ParentFolderKey, folders[0].GroupListFlag));
            // A folder's GroupIds and GroupListIds are filled from its link rows; a folder without
            // links gets an empty array, not null.
            Assert.Equal(new[] { 100, 101 }, folders[0].GroupIds);
            Assert.Equal(new[] { 11 }, folders[0].GroupListIds);
            Assert.Empty(folders[1].GroupIds);
            // The result order is not guaranteed when fetching by ids, so it is sorted before
            // comparing.
            Assert.Equal(new[] { 20, 22 }, reader.GetFolders(new[] { 22, 20 }, none).Select(x => x.Id).OrderBy(x => x));
            Assert.Equal(new[] { 2 }, reader.GetFolders(new[] { "f-home" }, none).Select(x => x.TimelineId));

            var lists = reader.GetGroupLists(new[] { 11, 10 }, none).ToArray();
            // The ids are requested as 11, 10 but come back ordered by Id.
            Assert.Equal(new[] { 10, 11 }, lists.Select(x => x.Id));
            Assert.Equal(new[] { 100, 101 }, lists[0].GroupIds);
            Assert.Equal("sync-11", lists[1].SyncId);
        }

        [Fact]
        public void GroupsComeBackOnceWithAllTheirAspectTags()
        {
            // Group 100 has two aspect tags. The count of 3 shows that joining the tags does not
            // repeat the group row.
            var groups = reader.GetGroups(new[] { 100, 101, 102 }, none).ToDictionary(x => x.Id);
            Assert.Equal(3, groups.Count);
            Assert.Equal(new[] { "tag-a1", "tag-a2" }, groups[100].TagKeys);
            Assert.Equal(("g-a", "Alpha", "first", 255), (groups[100].Key, groups[100].Name, groups[100].Description, groups[100].Color));
            Assert.Empty(groups[102].TagKeys);
            // The keys are requested as g-b, g-a but come back ordered by key.
            Assert.Equal(new[] { "g-a", "g-b" }, reader.GetGroups(new[] { "g-b", "g-a" }, none).Select(x => x.Key));
        }

        [Fact]
        public void ActivitiesAreReadAndCountedPerTimeline()
        {
            var activities = reader.GetActivities(1, none).ToArray();
            Assert.Equal(new[] { 1000, 1001, 1002 }, activities.Select(x => x.Id));
            // Start and end carry different offsets. 10:00 at +1 is 09:00 UTC, and 11:30 at +2 is
            // 09:30 UTC, so the activity lasts 30 minutes.
            Assert.Equal(new DateTimeOffset(2020, 1, 6, 10, 0, 0, TimeSpan.FromHours(1)), activities[1].StartTime);
            Assert.Equal(new DateTimeOffset(2020, 1, 6, 11, 30, 0, TimeSpan.FromHours(2)), activities[1].EndTime);
            Assert.Equal((10, 5L), (activities[0].GroupListId.Value, activities[0].ModificationIndex));
            Assert.Equal(new[] { 100, 101 }, activities[0].GroupIds);
            Assert.Null(activities[1].GroupListId);
            // An activity that is still open reads with an end on 9999-12-31.
            Assert.Equal(new DateTime(9999, 12, 31), activities[2].EndTime.DateTime);

            Assert.Equal(3, reader.CountActivities(1, none));
            Assert.Equal(1, reader.CountActivities(2, none));
            // A timeline with no activities counts 0 rather than throwing.
            Assert.Equal(0, reader.CountActivities(3, none));
        }

        [Fact]
        public void TimesheetsAndTagShortcutsHoldTheirRowsAndDocuments()
        {
            var timesheets = reader.GetTimesheets(none).ToArray();
            Assert.Equal(new[] { "ts-a", "ts-b" }, timesheets.Select(x => x.Name));
            var sheet = timesheets[0];
            Assert.Equal(("weekly", 3, 4, true, 2, true, 3), (sheet.Description, sheet.DateRangeViewSave.Since, sheet.DateRangeViewSave.To, sheet.TimelinesViewSave.IncludeAllTimelines, sheet.DataSelection.GroupBy, sheet.OrderByDescending, sheet.TimesheetsTabIndex));
            Assert.Equal(new[] { "1" }, sheet.TimelinesViewSave.Timelines);
            Assert.Equal(new DateTime(2020, 2, 1, 12, 0, 0), sheet.LastAccess);
            // A timesheet saved without a date range reads it back as null.
            Assert.Null(timesheets[1].DateRangeViewSave);

            var shortcut = reader.GetTagShortcuts(none).Single();
            // A shortcut's key is a single character.
            Assert.Equal('k', shortcut.Key);
            Assert.Equal(new[] { "tag-a1", "tag-b" }, shortcut.Tags);
        }

        [Fact]
        public void SettingsDocumentsAreReadAndAbsentOnesAreNull()
        {
            var database = reader.GetSourceDatabaseSettings(none);
            Assert.Equal(("db-1", @"C:\Data\old.sdf", false, "old"), (database.DatabaseId, database.DatabasePath, database.IsServerDatabase, database.DatabaseName));
            Assert.Equal(new[] { "tag-a1", "tag-b" }, reader.GetPinnedTags(none).Select(x => x.TagKey));
            Assert.Equal("Stopwatch", (string)reader.GetLastActiveTagController(none).Values["Mode"]);
            Assert.Equal("n", reader.GetLastStopwatchTag(none).Notes);
            Assert.Equal(TimeSpan.FromMinutes(25), reader.GetLastTimerDurations(none).DurationList.Single().Value);
            var pomodoro = reader.GetLastPomodoroTag(none);
            // A missing break tag reads as null, while the work tag is still filled.
            Assert.Equal(("w", null), (pomodoro.WorkTag.Notes, pomodoro.BreakTag));
            Assert.Equal("alpha", (string)reader.GetRecentSearches(none).Values["Searches"][0]);
            var quickBooks = reader.GetQuickBooksExportSettings(none);
            Assert.Equal((2020, "qb-1", 8), (quickBooks.AccountYear, quickBooks.ClientId, quickBooks.PunchInTimeHour));
            Assert.Equal(42, reader.GetSequenceValue("SettingsCount", none));
            // An unknown sequence name gives null, which keeps it distinct from a sequence whose
            // value is 0.
            Assert.Null(reader.GetSequenceValue("missing", none));
        }

        [Fact]
        public void StatisticsReadTheUserMadeRows()
        {
            Assert.Equal(new[] { "tag-a1", "tag-a2", "tag-b" }, reader.GetGroupStatistics(none).Select(x => x.TagKey));
            Assert.Equal(("tag-top", "t3"), reader.GetTopStatistics(none).Select(x => (x.TagKey, x.Tag3)).Single());
            Assert.Equal(new[] { ("g-a", (string)null, 0), ("g-b", "g-a", 1) }, reader.GetGroupStatisticsGroup(none).Select(x => (x.GroupKey, x.ParentGroupKey, x.TreeLevel)));
            var statistics = reader.GetStatistics(none).Single();
            Assert.Equal(("Mine", "100,101", 2, true, true), (statistics.Name, statistics.GroupIds, statistics.Grouping, statistics.DayFirst, statistics.Backwards));
            Assert.Equal(("My group", "Mine"), reader.GetStatisticsGroups(none).Select(x => (x.Name, x.Statistics)).Single());
        }

        [Fact]
        public void TagTableReadersReadTheirRows()
        {
            // Folders under one parent only; lambdas pair ids of the same folder only.
            Assert.Equal(new[] { 20 }, reader.GetExternalTimerFolders(none, 3).Select(x => x.Id));
            // TagTag holds two rows with ChildId 10 and one with ChildId 20, hence [10, 10] and
            // [20].
            Assert.Equal(new[] { new[] { 10, 10 }, new[] { 20 } }, reader.GetLambdas(new[] { 10, 20 }, none));
            Assert.Equal(new[] { (10, "{\"ID\":10}"), (20, "{\"ID\":20}") }, reader.ReadTagSourceDocuments(none).Select(x => (x.ID, x.Serialized)));

            var statistics = reader.ReadGroupStatistics(none).Single();
            // Tag 10 has activities of 60 and 30 minutes, giving 90. Rounding absorbs
            // floating-point error in the duration sum.
            Assert.Equal(("10", 90.0), (statistics.TagName, Math.Round(statistics.Duration, 3)));
            var group = reader.ReadGroupStatisticsGroups(none).Single();
            // Both dates come from activity end times: 10:00 on the 6th and 9:30 on the 7th. The
            // category is reached through TagCategory.
            Assert.Equal(("Work", new DateTime(2020, 1, 6, 10, 0, 0), new DateTime(2020, 1, 7, 9, 30, 0)), (group.CategoryName, group.FirstDate, group.LatestDate));
            var top = reader.ReadTopStatistics(none).Single();
            Assert.Equal(("Work", 90.0, new DateTime(2020, 1, 7, 9, 30, 0)), (top.CategoryName, Math.Round(top.Duration, 3), top.LatestDate));
        }

        [Fact]
        public void CompressedDocumentsAndServersAreRead()
        {
            var document = reader.GetTagSourceInstanceDocuments(none).Single();
            // The stored document data is read back as plain JSON text in DynamicData.
            Assert.Equal((new Guid("6f1c1f0e-0000-4000-8000-000000000001"), 3L, 77L), (document.Guid, document.RevisionNumber, document.DataSize));
            Assert.Equal((7, "TagAdapter", "{\"a\":1}"), (document.ID, document.DynamicType, document.DynamicData));

            var server = reader.GetServers(none).Single();
            // A server with no stored password reads as null.
            Assert.Equal((1, "Main", "http://127.0.0.1:5080", "user", (string)null), (server.Id, server.ServerName, server.ServerUrl, server.ServerUser, server.ServerPassword));
        }
    }
}
