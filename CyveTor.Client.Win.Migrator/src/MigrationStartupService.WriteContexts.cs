/*
 * Gives small accessors over source activities, groups, group lists, folders and timelines, and
 * helpers that tag change arrays with an index and serialize them into chunk bundles.
 * TimelineContext carries the timeline, owning service, transaction and cancellation token shared
 * by a write. ChangeLogWriteContext queues changes, keeps entity keys for activity changes, and
 * hands the queue to the owner's WriteChangeLogChunksAsync. It then carries the returned chunk
 * number into the next write and adds up the activity count it reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class ActivityFilterCache
    {
        internal int CountFolderItems(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int CountFolderEntries(SourceFolder folder)
        {
            return folder.FolderId;
        }

        /// <summary>
        /// The index travels with the array so its position survives later steps that may reorder
        /// work.
        /// </summary>
        internal Pair<int, Change[]> CreateChangeEntry(Change[] changes, int index)
        {
            return new Pair<int, Change[]>(index, changes);
        }

        /// <summary>
        /// Each change is converted with ChangeDto.CreateFrom and the DTOs are serialized as one
        /// chunk; the index and original changes are kept beside the bytes, e.g. index 3 with two
        /// changes gives (3, changes, bytes of two DTOs).
        /// </summary>
        internal Triple<int, Change[], byte[]> BuildChangeBundle(Pair<int, Change[]> entry)
        {
            return new Triple<int, Change[], byte[]>(entry.Item1, entry.Item2,
                ChangeDto.SerializeChunk(entry.Item2.Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray()));
        }

        internal int GetBundleIndex(Triple<int, Change[], byte[]> bundle)
        {
            return bundle.Item1;
        }

        /// <summary>
        /// string.Equals compares ordinally and is case-sensitive.
        /// </summary>
        internal bool IsActivityChange(Change change)
        {
            return string.Equals(change.EntityType, EntityTypes.Activity);
        }

        internal bool HasGroupList(SourceActivity activity)
        {
            int? id = activity.GroupListId;
            return id.HasValue;
        }

        /// <summary>
        /// Reading Value throws when GroupListId is null, so HasGroupList has to be checked first.
        /// </summary>
        internal int GetGroupListId(SourceActivity activity)
        {
            int? id = activity.GroupListId;
            return id.Value;
        }

        internal bool HasGroup(SourceActivity activity)
        {
            int? id = activity.GroupId;
            return id.HasValue;
        }

        /// <summary>
        /// Throws when GroupId is null; check HasGroup first.
        /// </summary>
        internal int GetGroupId(SourceActivity activity)
        {
            int? id = activity.GroupId;
            return id.Value;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groups)
        {
            return groups.GroupIds;
        }

        internal bool HasFolder(SourceGroup group)
        {
            int? id = group.FolderId;
            return id.HasValue;
        }

        /// <summary>
        /// Throws when FolderId is null; check HasFolder first.
        /// </summary>
        internal int GetFolderId(SourceGroup group)
        {
            int? id = group.FolderId;
            return id.Value;
        }

        /// <summary>
        /// Yields one of two resource-table values, depending on whether the source type name
        /// equals the string-table entry.
        /// </summary>
        internal int GetSourceTypeOrder(SourceTimeline timeline)
        {
            if (string.Equals(timeline.SourceTypeName, StringTable.das(5745)))
            {
                return ResourceTables.GetInt(0);
            }

            return ResourceTables.GetInt(4);
        }

        /// <summary>
        /// Same two values, chosen by whether the type name equals the Application schema's storage
        /// package table name.
        /// </summary>
        internal int GetApplicationOrder(SourceTimeline timeline)
        {
            if (string.Equals(timeline.TypeName, ChangeLogSchemas.Application.StoragePackageTableName))
            {
                return ResourceTables.GetInt(0);
            }

            return ResourceTables.GetInt(4);
        }
    }

    /// <summary>
    /// Shared by every ChangeLogWriteContext of one timeline, so all of them write under the same
    /// transaction and token.
    /// </summary>
    internal sealed class TimelineContext
    {
        public Timeline Timeline;

        public MigrationStartupService Owner;

        public IDatabaseTransaction Transaction;

        public CancellationToken Cancellation;
    }

    /// <summary>
    /// Holds the state of one change-log write: the pending queue, the entity keys for activity
    /// changes, the last chunk number written and the count of activity changes written.
    /// </summary>
    internal sealed class ChangeLogWriteContext
    {
        public ConcurrentQueue<Change> PendingChanges;

        public List<EntityKeyItem> EntityKeys;

        /// <summary>
        /// Passed to the writer as the chunk to continue after, then replaced by the number the
        /// writer returns.
        /// </summary>
        public int LastChunkNumber;

        public SqlChangeLog SqlChangeLog;

        public int ActivityCount;

        public Action<long> ProgressCallback;

        public TimelineContext Context;

        public Func<Task> Flush;

        /// <summary>
        /// Context must be set before the first call, because activity changes read the timeline
        /// schema to build their key.
        /// </summary>
        internal void EnqueueChange(Change change)
        {
            PendingChanges.Enqueue(change);

            if (string.Equals(change.EntityType, EntityTypes.Activity))
            {
                EntityKeys.Add(BuildEntityKey(change, Context.Timeline.Schema));
            }
        }

        internal async Task WriteChangesAsync()
        {
            using (CommandFactory.Create(StringTable.das(5562), null))
            {
                // The full batches of the pending queue are written as the chunks after the last
                // one under the context's transaction, and the context's cancellation token is
                // passed through.
                var result = await Context.Owner.WriteChangeLogChunksAsync(Context.Transaction, SqlChangeLog.ChangeLog.Key,
                        LastChunkNumber, PendingChanges, ChangeChunkSize, ResourceTables.GetInt(0) != 0,
                        Context.Cancellation)
                    .ConfigureAwait(ResourceTables.GetInt(0) != 0);

                // The chunk number returned by the write replaces LastChunkNumber, so the next
                // write continues from it.
                LastChunkNumber = result.Item1;
                // Activity changes accumulate across writes and the running total is reported.
                ActivityCount = ActivityCount + result.Item2;
                // The callback gets the running total, not the count from this write; writes of 40
                // and then 25 activities report 40 and then 65.
                ProgressCallback(ActivityCount);
            }
        }
    }
}
