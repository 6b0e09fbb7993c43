using System;
using System.Linq;
using System.Threading;
using Shared.Storage;
using Shared.Storage.Reporting;
using Xunit;
using static CyveTor.Tests.Reporting.ReportingHost;

namespace CyveTor.Tests.Reporting
{
    /// <summary>
    /// Checks a report saved through the host: each entity type is read back, and deleting the
    /// report leaves rows behind until garbage collection runs.
    /// </summary>
    public class EntityReportTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public void SavedEntitiesAreReadBackAndADeletedReportIsCollected()
        {
            using (var host = new ReportingHost())
            {
                // Group ids run from 1 to 101. The group list below refers to the last of them and
                // to group 2.
                var groups = Enumerable.Range(1, 101).Select(i => Group(i, "g" + i)).ToArray();
                // Only group 1 is put in folder 7, so the lookup by folder must return that group
                // alone.
                groups[0].FolderId = 7;
                var update = NewReport("p1", groups);
                update.ReportUpdate.Timeline = new ReportTimeline { TimelineKey = "t-p1", PublishKey = "p1", Name = "Documents", SchemaVersion = new Version(1, 0), BaseSchemaVersion = new Version(1, 0) };
                update.ReportUpdate.CreateFolders = new[] { new ReportFolder { FolderId = 7, Key = "f", Name = "Folder", CurrentChangeId = new RandomSequence(1, 1) } };
                // The ids are given out of order (101, then 2). The list is read back with that
                // same order.
                var list = new ReportGroupList { GroupListId = 5, ReportGroupType = 1, Key = "l", KeyHash = ReportHelper.CreateKeyHash("l"), GroupIds = new[] { 101, 2 },
                    CurrentChangeId = new RandomSequence(3, 1) };
                update.ReportUpdate.CreateGroupLists = new[] { list };
                // The list goes into the entity cache as well as into the created lists, the same
                // way NewReport stores the groups.
                update.ReportUpdate.EntityCache.GroupListCache[5] = list;
                var report = host.Reports.UpdateReportAsync(update, None).Result;
                var entities = host.Reports.EntityReportDatabase;

                Assert.Equal("Documents", entities.GetTimelineAsync(report, None).Result.Name);
                Assert.Equal("Folder", entities.GetFoldersAsync("p1", new[] { 7 }, None).Result.Single().Name);
                Assert.Equal(101, entities.GetGroupsAsync("p1", Enumerable.Range(1, 101).ToArray(), None).Result.Length);
                Assert.Equal(1, entities.GetGroupsAsync("p1", new[] { "g1" }, None).Result.Single().GroupId);
                Assert.Equal(1, entities.GetGroupsByFolderIdsAsync("p1", new[] { 7 }, None).Result.Single().GroupId);
                Assert.Equal(new[] { 101, 2 }, entities.GetGroupListsContainingGroupIdsAsync("p1", new[] { 2 }, None).Result.Single().GroupIds);
                Assert.NotNull(entities.GetGroupsAsync("p1", new[] { 1 }, None).Result.Single().CommonId);

                // Once deleted, the report can no longer be read. Its rows are still stored,
                // though, and only the garbage collection below removes them.
                entities.DeleteReportAsync("p1", report.Timestamp, None).Wait();
                Assert.Null(entities.GetReportAsync("p1", None).Result);
                host.Reports.CollectGarbageAsync(None).Wait();
                // SQLite returns counts as 64-bit integers, so the summed total is compared to a
                // long zero.
                Assert.Equal(0L, host.Query("select (select count(*) from Ar_Group) + (select count(*) from Ar_Timeline) + (select count(*) from Ar_GroupListItem) " +
                    "+ (select count(*) from Document where DocumentType = 'Report')")[0][0]);
            }
        }
    }
}
