/*
 * Writes queued changes of a change log to the target core database as numbered chunks.
 * WriteChangeLogChunksAsync drains the queue into batches, builds the batches' bundles in parallel
 * through ActivityFilterCache, sorts them back into order, and saves each one as a content row
 * plus a matching change row. The nested context classes hold source groups, group lists and
 * folders by id, with predicates that find a group by name or test whether an id is absent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Changes per chunk of a change log: the size of the activity batches they are built from.
    /// </summary>
    private static readonly int ChangeChunkSize = ResourceTables.GetInt(17);

    /// <summary>
    /// Returns the last chunk number written, which a later call can continue from, and how many
    /// written changes IsActivityChange counts; with no batch taken these are lastChunkNumber and
    /// 0.
    /// </summary>
    private async Task<Tuple<int, int>> WriteChangeLogChunksAsync(
        IDatabaseTransaction transaction,
        string changeLogKey,
        int lastChunkNumber,
        ConcurrentQueue<Change> changes,
        int batchSize,
        bool isQueueComplete,
        CancellationToken cancellationToken)
    {
        int chunkNumber = lastChunkNumber;
        List<Change[]> batches = new List<Change[]>();
        int activityChangeCount = 0;

        // While the queue is still being filled, only full batches are taken and a partial
        // remainder waits for a later call. With batchSize 100 and 250 queued, an incomplete queue
        // gives two batches and leaves 50, and a complete one gives 100, 100 and 50.
        while (changes.Count >= (isQueueComplete ? 1 : batchSize))
        {
            // When fewer than batchSize remain, the rest is taken as one last batch.
            batches.Add(changes.DequeueRange(Math.Min(batchSize, changes.Count)).ToArray());
        }

        // Each batch gets its list index. The bundles are built in parallel, so they are sorted by
        // GetBundleIndex to fix the order in which they are written. Item2 holds the batch's
        // changes and Item3 the bytes stored in the content row.
        Triple<int, Change[], byte[]>[] chunks = batches
            .Select((batch, index) => ActivityFilterCache.Instance.CreateChangeEntry(batch, index))
            .AsParallel()
            .Select(entry => ActivityFilterCache.Instance.BuildChangeBundle(entry))
            .OrderBy(bundle => ActivityFilterCache.Instance.GetBundleIndex(bundle))
            .ToArray();

        foreach (Triple<int, Change[], byte[]> chunk in chunks)
        {
            // The pre-increment makes the first chunk lastChunkNumber + 1; with lastChunkNumber 4
            // and three chunks, rows 5, 6 and 7 are written.
            await targetCoreDatabase.CreateContentRowAsync(transaction, changeLogKey, ++chunkNumber, chunk.Item3, cancellationToken).ConfigureAwait(false);
            // The change row puts the chunk just saved at its place in the log.
            await targetCoreDatabase.CreateChangeRowAsync(transaction, changeLogKey, chunkNumber, chunkNumber, cancellationToken).ConfigureAwait(false);
            // Only changes that IsActivityChange accepts add to the count, not every change in the
            // chunk.
            activityChangeCount += chunk.Item2.Count(change => ActivityFilterCache.Instance.IsActivityChange(change));
        }

        return Tuple.Create(chunkNumber, activityChangeCount);
    }

    internal sealed partial class ComputerUsageContext
    {
        /// <summary>
        /// Must be filled before FindGroupByName is called.
        /// </summary>
        public Dictionary<int, SourceGroup> GroupsById;

        internal SourceGroup FindGroupByName(string name)
        {
            GroupNameFilter filter = new GroupNameFilter();
            filter.targetName = name;
            // First throws when no group has that name; with several matches, the first one the
            // dictionary enumerates is returned.
            return GroupsById.Values.First(filter.MatchesTargetName);
        }
    }

    internal sealed class GroupNameMatcher
    {
        public string expectedName;

        internal bool MatchesExpectedName(SourceGroup group)
        {
            return group.Name == expectedName;
        }
    }

    internal sealed class GroupNameFilter
    {
        public string targetName;

        internal bool MatchesTargetName(SourceGroup group)
        {
            return string.Equals(group.Name, targetName);
        }
    }

    internal sealed class FolderContext
    {
        public Dictionary<int, int> seenIds;

        internal bool IsUnseenId(int id)
        {
            // Returns true when the id is absent from seenIds.
            return !seenIds.ContainsKey(id);
        }
    }

    internal sealed class FolderFilterContext
    {
        public int[] allowedFolderIds;
        public Func<SourceFolder, bool> folderFilter;

        internal bool IsAllowedFolder(SourceFolder folder)
        {
            // A linear search of the array, so its cost grows with the number of allowed ids.
            return allowedFolderIds.Contains(folder.Id);
        }
    }

    internal sealed class ActivityMigrationContext
    {
        /// <summary>
        /// The seen and IdSet dictionaries are used by the Is* checks only for their keys; the ById
        /// dictionaries map ids to source objects.
        /// </summary>
        public Dictionary<int, int> seenGroupIds;
        public Dictionary<int, SourceGroupList> groupListsById;
        public Dictionary<int, int> groupListIdSet;
        public Dictionary<int, SourceGroup> groupsById;
        public Dictionary<int, int> folderIdSet;
        public Dictionary<int, SourceFolder> foldersById;

        /// <summary>
        /// Like the other Is* checks here, this returns true when the id is NOT present.
        /// </summary>
        internal bool IsUnseenGroupId(int id)
        {
            return !seenGroupIds.ContainsKey(id);
        }

        internal void AddGroupList(SourceGroupList groupList)
        {
            // Assigning through the indexer replaces an entry with the same id rather than
            // throwing, as Add would.
            groupListsById[groupList.Id] = groupList;
        }

        internal bool IsGroupListMissing(int id)
        {
            return !groupListsById.ContainsKey(id);
        }

        internal bool IsUnseenListId(int id)
        {
            return !groupListIdSet.ContainsKey(id);
        }

        internal void AddGroup(SourceGroup group)
        {
            groupsById[group.Id] = group;
        }

        internal bool IsGroupMissing(int id)
        {
            return !groupsById.ContainsKey(id);
        }

        internal bool IsUnseenFolderId(int id)
        {
            return !folderIdSet.ContainsKey(id);
        }

        internal void AddFolder(SourceFolder folder)
        {
            foldersById[folder.Id] = folder;
        }

        internal bool IsFolderMissing(int id)
        {
            return !foldersById.ContainsKey(id);
        }
    }

    internal sealed class KeyValueMatcher
    {
        /// <summary>
        /// Compared with the pair's Key; the pair's Value is not checked.
        /// </summary>
        public int expectedValue;

        internal bool MatchesValue(KeyValuePair<int, int> pair)
        {
            return pair.Key == expectedValue;
        }
    }
}
