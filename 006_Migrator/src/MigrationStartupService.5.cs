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
            return FolderIdOf.dxn(folder);
        }

        internal int CountFolderEntries(SourceFolder folder)
        {
            return FolderIdOf.dxn(folder);
        }

        internal Pair<int, Change[]> CreateChangeEntry(Change[] changes, int index)
        {
            return td.efh(index, changes);
        }

        internal Triple<int, Change[], byte[]> BuildChangeBundle(Pair<int, Change[]> entry)
        {
            // The bundle keeps the entry's index and changes and adds a serialized form of those
            // same changes as DTOs, so all three parts describe one batch.
            return th.efp(te.efj(entry), tf.efl(entry),
                tg.efn(tf.efl(entry).Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray()));
        }

        internal int SerializeChangeBundle(Triple<int, Change[], byte[]> bundle)
        {
            return ti.efr(bundle);
        }

        internal bool IsActivityChange(Change change)
        {
            return NameComparer.dwx(rm.ebz(change), EntityTypes.Activity);
        }

        internal bool IsActivityMapped(SourceActivity activity)
        {
            int? id = qe.dzj(activity);
            return oo.dwf(ref id);
        }

        internal int GetActivityMappingId(SourceActivity activity)
        {
            int? id = qe.dzj(activity);
            return oq.dwj(ref id);
        }

        internal bool IsTimelineActivityMapped(SourceActivity activity)
        {
            int? id = qd.dzh(activity);
            return oo.dwf(ref id);
        }

        internal int GetTimelineActivityId(SourceActivity activity)
        {
            int? id = qd.dzh(activity);
            return oq.dwj(ref id);
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groups)
        {
            return qp.eaf(groups);
        }

        internal bool IsGroupMapped(SourceGroup group)
        {
            int? id = ra.ebb(group);
            return oo.dwf(ref id);
        }

        internal int GetGroupMappingId(SourceGroup group)
        {
            int? id = ra.ebb(group);
            return oq.dwj(ref id);
        }

        internal int GetTimelineStatus(SourceTimeline timeline)
        {
            if (ValueComparer.dkl(tj.eft(timeline), StringTable.das(5745)))
            {
                return ResourceTables.GetInt(0);
            }

            return ResourceTables.GetInt(4);
        }

        internal int GetTimelineApplicationStatus(SourceTimeline timeline)
        {
            if (ValueComparer.dkl(sy.eex(timeline), ox.dwv(ow.dwt(ChangeLogSchemas.Application))))
            {
                return ResourceTables.GetInt(0);
            }

            return ResourceTables.GetInt(4);
        }
    }

    internal sealed class TimelineContext
    {
        public Timeline Timeline;

        public MigrationStartupService Owner;

        public IDatabaseTransaction Transaction;

        public CancellationToken Cancellation;
    }

    /// <summary>
    /// Holds the state of one change-log write: the pending queue, the entity keys for activity
    /// changes, and the running change and byte totals.
    /// </summary>
    internal sealed class ChangeLogWriteContext
    {
        public ConcurrentQueue<Change> PendingChanges;

        public List<EntityKeyItem> EntityKeys;

        public int ChangeCount;

        public SqlChangeLog SqlChangeLog;

        public int ProcessedBytes;

        public Action<long> ProgressCallback;

        public TimelineContext Context;

        public Func<Task> Flush;

        /// <summary>
        /// Each change is queued first, so an activity change is never indexed without also being
        /// pending for the write.
        /// </summary>
        internal void EnqueueChange(Change change)
        {
            PendingChanges.Enqueue(change);

            if (StringEquality.eeb(rm.ebz(change), EntityTypes.Activity))
            {
                // Only activity changes get an entity key, tagged with the current timeline, so
                // the entity-key index covers activities alone while every change is still queued
                // for writing.
                EntityKeys.Add(vm.ejz(change, vl.ejx(Context.Timeline)));
            }
        }

        internal async Task WriteChangesAsync()
        {
            using (CommandFactory.dul(StringTable.das(5562), null))
            {
                // The whole pending queue, the current change count and the change log's targets
                // are written in one call under the context's transaction, and the context's
                // cancellation token is passed through.
                var result = await vq.ekh(Context.Owner, Context.Transaction, PendingChanges, ChangeCount,
                        vo.ekd(SqlChangeLog), uu.eip(vp.ekf(SqlChangeLog)), ResourceTables.GetInt(0) != 0,
                        Context.Cancellation)
                    .ConfigureAwait(ResourceTables.GetInt(0) != 0);

                // The count returned by the write replaces ChangeCount rather than adding to it,
                // so the next write starts from the value the store reports.
                ChangeCount = vs.ekl(result);
                // Bytes accumulate across writes and the running total, not the batch size, is
                // reported: batches of 400 then 250 bytes report 400 and then 650.
                ProcessedBytes = ProcessedBytes + vt.ekn(result);
                ProgressCallback(ProcessedBytes);
            }
        }
    }
}
