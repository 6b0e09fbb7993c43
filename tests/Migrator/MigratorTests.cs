using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.Infrastructure;
using CyveTor.Tests.Migrator.Source;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Xunit;

namespace CyveTor.Tests.Migrator
{
    /// <summary>
    /// Each test instance gets its own folder under the temp path, so tests running in parallel
    /// never share a source or target database.
    /// </summary>
    public class MigratorTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "migrate-" + Guid.NewGuid().ToString("N"));

        public MigratorTests() => Directory.CreateDirectory(folder);

        /// <summary>
        /// Deletes recursively, because the migration leaves a whole target directory behind.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void MigrateMovesTheOldDatabaseIntoTheTarget()
        {
            var source = Path.Combine(folder, "old.sdf");
            var target = Path.Combine(folder, "target");
            OldDatabase.Create(source, "pw");

            // Exit code 0 means the migration succeeded; the other test shows the failing cases
            // return 1.
            Assert.Equal(0, Program.RunAsync(new[] { "migrate", "--source", source, "--password", "pw", "--target", target }, CancellationToken.None).Result);

            // With pooling off, closing the connection releases the file, so Dispose can delete
            // the folder afterwards.
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(target, "CyveTorCore.db"), Pooling = false }.ToString()))
            {
                connection.Open();
                // Documents are grouped by type; types that hold several documents, like
                // Timesheet, are checked as a set.
                var documents = Query(connection, "select DocumentType, Id, Content from Document")
                    .ToLookup(r => (string)r[0], r => JObject.Parse((string)r[2]));
                // Throws if a type has no document or more than one, so each use also asserts the
                // type was written exactly once.
                JObject Single(string type) => documents[type].Single();

                Assert.Equal(new[] { "ts-a", "ts-b" }, documents["Timesheet"].Select(x => (string)x["Name"]).OrderBy(x => x));
                Assert.Equal("weekly", documents["Timesheet"].Single(x => (string)x["Name"] == "ts-a")["Description"]);
                var group = Single("StatisticsGroups");
                Assert.Equal("My group", group["Name"]);
                Assert.Equal(new[] { "Mine" }, group["Statistics"].Select(x => (string)x["Name"]));
                Assert.Equal(new[] { "g-a", "g-b" }, group["Statistics"][0]["GroupKeys"].Select(x => (string)x["Key"]));
                Assert.Equal("Stopwatch", Single("LastActiveTagController")["Mode"]);
                Assert.Equal("tag-a1", Single("LastStopwatchTag")["Tags"][0]);
                Assert.Equal("tag-b", Single("LastTimerDurations")["DurationList"][0]["Key"]);
                Assert.Equal("w", Single("LastPomodoroTag")["WorkTag"]["Notes"]);
                Assert.Equal("alpha", Single("RecentSearches")["Searches"][0]);
                Assert.Equal(2020, (int)Single("QuickBooksSettings")["AccountYear"]);
                Assert.Equal("qb-1", Single("QuickBooksSettings")["ClientId"]);
                var settings = Single("Settings");
                // The pinned tags and tag shortcuts of the old database end up inside the Settings
                // document, under these keys.
                Assert.Equal(new[] { "tag-a1", "tag-b" }, settings[StringTable.GetString(6028)][0]["Tags"].Select(x => (string)x));
                Assert.Equal(new[] { "tag-a1", "tag-b" }, settings[StringTable.GetString(6048)].Select(x => (string)x["TagKey"]));
                Assert.Equal("Main", settings["migration.test.migratedGroup"]["Name"]);
                Assert.Equal("TagAdapter", Single("")["ServiceProviderId"]);
                var combinations = Single("TagCombinationList");
                // The combinations point at the tag source's new id, not its old one (7).
                Assert.Equal(Convert.ToInt32(Query(connection, "select Id from Document where DocumentType = ''").Single()[0]), (int)combinations["TagSourceInstanceId"]);
                Assert.Equal(new[] { "tag-a1", "tag-b" }, combinations["TagCombinations"][0]["Tags"].Select(x => (string)x));

                // Each timeline has its own change log, holding its folders, groups, group lists and activities.
                Assert.Equal(new[] { "cat-home", "cat-work" }, Query(connection, "select Id from Document where DocumentType = 'ChangeLog' order by Id").Select(r => (string)r[0]));
                var work = Changes(connection, "cat-work");
                Assert.Equal(new[] { "f-child", "f-root" }, Keys(work, "Folder"));
                Assert.Equal(new[] { "g-a", "g-b", "g-c" }, Keys(work, "Group"));
                var activities = work.Where(x => x.EntityType == "Activity").ToArray();
                Assert.Equal(3, activities.Length);
                // An activity's GroupListId is the entity id of a group list change within the
                // same change log, not an id from the old database.
                var groupList = work.Single(x => x.EntityId == Convert.ToInt32(activities[0].NewValues["GroupListId"]));
                // The group list's GroupIds are also change-log entity ids; each one is mapped
                // back to its group's Key.
                Assert.Equal(new[] { "g-a", "g-b" }, ((JArray)groupList.NewValues["GroupIds"]).Select(id => (string)work.Single(x => x.EntityId == (int)id).NewValues["Key"]));
                // The second activity had no group list in the source, and the migration keeps
                // that as null.
                Assert.Null(activities[1].NewValues["GroupListId"]);
                var home = Changes(connection, "cat-home");
                Assert.Equal(new[] { "f-home" }, Keys(home, "Folder"));
                // The source stores times with their own offsets; comparing in UTC keeps this
                // check independent of the machine's time zone.
                Assert.Equal(new DateTime(2020, 1, 8, 8, 0, 0), ((DateTime)home.Single(x => x.EntityType == "Activity").NewValues["StartTime"]).ToUniversalTime());
            }
        }

        [Fact]
        public void UnknownCommandOrMissingSourceExitsWithOne()
        {
            // An unknown command is rejected before anything is read.
            Assert.Equal(1, Program.RunAsync(new[] { "frobnicate" }, CancellationToken.None).Result);
            // A source file that does not exist also gives 1, and no password is needed to reach
            // that check.
            Assert.Equal(1, Program.RunAsync(new[] { "migrate", "--source", Path.Combine(folder, "none.sdf"), "--target", folder }, CancellationToken.None).Result);
        }

        [Fact]
        public void CopyReadsASourceThatIsHeldOpen()
        {
            var source = Path.Combine(folder, "held.sdf");
            File.WriteAllText(source, "old");
            // The handle is opened for writing and shares read and write access. The copy has to
            // open the file with sharing that tolerates a writer, or it would fail here.
            using (new FileStream(source, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                FileHelper.CopyAsync(source, Path.Combine(folder, "copy.sdf"), false, null, CancellationToken.None).Wait();
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "copy.sdf")));
        }

        private static ChangeDto[] Changes(SqliteConnection connection, string changeLogKey)
        {
            // Change logs are stored as binary chunks. Each row's first column is one chunk, and
            // each chunk holds several changes.
            return Query(connection, new SqlTimelineDatabaseProvider().GetChunksSql(changeLogKey))
                .SelectMany(r => ChangeDto.DeserializeChunk((byte[])r[0])).ToArray();
        }

        private static string[] Keys(IEnumerable<ChangeDto> changes, string entityType)
        {
            return changes.Where(x => x.EntityType == entityType).Select(x => (string)x.NewValues["Key"]).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Every row is read before the reader is disposed, so callers can run another query on the
        /// same connection while they use the results.
        /// </summary>
        private static List<object[]> Query(SqliteConnection connection, string sql)
        {
            var rows = new List<object[]>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }
    }
}
