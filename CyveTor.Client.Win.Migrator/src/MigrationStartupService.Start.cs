/*
 * Runs the migrator's startup work. StartAsync awaits its steps one after another in a fixed
 * order: source database settings, dynamic settings, tags, timelines, the remaining data, and
 * QuickBooks settings. It then reports completion and marks the migration as succeeded.
 * RunStartupSteps reads the selected source database, may point the global ActiveDatabase setting
 * at it, and records its name in the target core database. ActivityFilterCache provides one shared
 * instance whose methods act as selector and key functions, plus static delegate fields that
 * callers fill on first use and then reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Core.Tracing;
using Shared.Storage.Databases;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The returned sequence is lazy, so nothing is sorted until it is enumerated. It sorts by
    /// GetSourceTypeOrder and breaks ties with GetApplicationOrder. Each delegate is built from the
    /// shared instance the first time it is needed and stored in its static field, and later calls
    /// reuse the stored delegate. OrderBy is a stable sort, so timelines whose two keys are both
    /// equal keep their input order.
    /// </summary>
    private static IEnumerable<SourceTimeline> SortTimelines(IEnumerable<SourceTimeline> timelines)
    {
        return timelines
            .OrderBy(ActivityFilterCache.CachedTimelineOrder
                ?? (ActivityFilterCache.CachedTimelineOrder = ActivityFilterCache.Instance.GetSourceTypeOrder))
            .ThenBy(ActivityFilterCache.CachedTimelineThenOrder
                ?? (ActivityFilterCache.CachedTimelineThenOrder = ActivityFilterCache.Instance.GetApplicationOrder));
    }

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // The value is read once and the same object is passed to every step that takes it.
        MigrationInfo migrationInfo = MigrationInfo.Current;

        // If no source database is selected, this step returns early without throwing, and the
        // later steps still run.
        await RunStartupSteps(cancellationToken).ConfigureAwait(false);

        // The settings servers taken over here are read by the timeline step.
        await MigrateDynamicSettings(migrationInfo, cancellationToken).ConfigureAwait(false);

        await MigrateTagsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        await LoadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        // Timesheets, reports, last active tags and recent searches.
        await MigrateAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        await MigrateQuickBooksSettings(cancellationToken).ConfigureAwait(false);

        // This line and the next are reached only if every earlier step completed without
        // throwing, so a failed step never marks the migration as succeeded.
        progressReport.ReportCompleted();

        MigrationResult.SetSucceeded(true);

        return StartupServiceStartResult.Continue;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // There is nothing to release on stop, so this returns an already completed task.
        return Task.FromResult<bool>(true);
    }

    private async Task RunStartupSteps(CancellationToken cancellationToken)
    {
        using (Trace.BeginScope("Updating source database settings", null))
        {
            SourceDatabaseSettings sourceDatabase = sourceReader.GetSourceDatabaseSettings(cancellationToken);

            if (sourceDatabase is null)
            {
                Trace.Verbose("No source database selected. Aborting.");

                return;
            }

            // The active database is written only for a non-empty path that is either marked as
            // not a server database, or has an unknown server flag and exactly matches the default
            // path (ordinal, case-sensitive compare). For example, IsServerDatabase false with any
            // non-empty path is written. IsServerDatabase null with a path other than the default
            // is skipped, and IsServerDatabase true is always skipped.
            if (!string.IsNullOrEmpty(sourceDatabase.DatabasePath)
                && (sourceDatabase.IsServerDatabase == false
                    || (sourceDatabase.IsServerDatabase == null
                        && string.Equals(sourceDatabase.DatabasePath, ClientEnvironment.Current.DefaultDatabasePath))))
            {
                // The updater is disposed when this block ends, after SaveAsync has finished.
                using (IGlobalAppSettingsUpdater appSettingsUpdater = await globalAppSettings.CreateUpdaterAsync(cancellationToken).ConfigureAwait(false))
                {
                    appSettingsUpdater.SetValue("ActiveDatabase", sourceDatabase.DatabasePath);
                    await appSettingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // Commit is called only after SetSourceDatabaseAsync completes. If that call throws,
            // Commit is skipped and the using block disposes the uncommitted transaction.
            using (IDatabaseTransaction databaseTransaction = await sqlDatabase.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await targetCoreDatabase.SetSourceDatabaseAsync(databaseTransaction, sourceDatabase.DatabaseName, cancellationToken).ConfigureAwait(false);
                databaseTransaction.Commit();
            }
        }
    }

    [Serializable]
    internal sealed partial class ActivityFilterCache
    {
        /// <summary>
        /// Each of these fields stays null until a caller assigns it, typically with the ?? pattern
        /// used in SortTimelines, and then holds the value for the life of the process.
        /// </summary>
        public static Func<SourceTimeline, SourceTimeline> CachedTimelineIdentity;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> CachedViewTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> CachedViewTimelineKey;
        public static Func<Change, int> CachedChangeKey;
        public static Func<Change, int> CachedChangeOrder;
        public static Func<Change, int> CachedChangeGroup;
        public static Func<SettingsServerDto, bool> CachedServerMissing;
        public static Func<SourceFolder, int> CachedFolderOrder;
        public static Func<SourceGroup, int> CachedGroupOrder;
        public static Func<SourceGroup, bool> CachedHasParentGroup;
        public static Func<SourceGroup, int> CachedGroupOrderKey;
        public static Func<SourceFolder, int> CachedFolderKey;
        public static Func<SourceFolder, int> CachedFolderSortKey;
        public static Func<SourceFolder, int> CachedFolderRank;
        public static Func<Change[], int, Pair<int, Change[]>> CachedChangeBatchSelector;
        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> CachedChangeBatchPacker;
        public static Func<Triple<int, Change[], byte[]>, int> CachedChangeBatchSize;
        public static Func<Change, bool> CachedChangeFilter;
        public static Func<SourceActivity, bool> CachedActivityFilter;
        public static Func<SourceActivity, int> CachedActivityKey;
        public static Func<SourceActivity, bool> CachedActivityNonEmpty;
        public static Func<SourceActivity, int> CachedActivityOrder;
        public static Func<SourceGroupList, IEnumerable<int>> CachedGroupListIds;
        public static Func<SourceGroup, bool> CachedGroupFilter;
        public static Func<SourceGroup, int> CachedGroupSortKey;
        public static Func<SourceTimeline, int> CachedTimelineOrder;
        public static Func<SourceTimeline, int> CachedTimelineThenOrder;

        /// <summary>
        /// The single shared object whose instance methods the cached delegates are built from.
        /// </summary>
        public static readonly ActivityFilterCache Instance = new ActivityFilterCache();

        /// <summary>
        /// This is an identity selector, so the timeline itself serves as the element or key.
        /// </summary>
        internal SourceTimeline SelectTimeline(SourceTimeline timeline)
        {
            return timeline;
        }

        internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3;
        }

        /// <summary>
        /// Keys on the view timeline's Id. A tuple whose Item3 is null makes this throw.
        /// </summary>
        internal int ViewTimelineKey(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3.Id;
        }

        /// <summary>
        /// SelectChangeKey, SelectChangeOrder and SelectChangeGroup all return the entity id (the running counter), so keying,
        /// ordering and grouping changes all use the same value.
        /// </summary>
        internal int SelectChangeKey(Change change)
        {
            return change.EntityId;
        }

        internal int SelectChangeOrder(Change change)
        {
            return change.EntityId;
        }

        internal int SelectChangeGroup(Change change)
        {
            return change.EntityId;
        }

        /// <summary>
        /// Returns true only when the Settings property is null.
        /// </summary>
        internal bool IsServerSettingsMissing(SettingsServerDto serverSettings)
        {
            return serverSettings.Settings == null;
        }

        /// <summary>
        /// Returns the same FolderId as FolderSortKey, so folders ordered by either method come out
        /// in the same order.
        /// </summary>
        internal int SelectFolderOrder(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int SelectGroupOrder(SourceGroup group)
        {
            return group.GroupId;
        }

        /// <summary>
        /// This returns true when ParentGroupId has a value, which is the case in which
        /// GetParentGroupId can read it without throwing.
        /// </summary>
        internal bool HasParentGroup(SourceGroup group)
        {
            int? parentGroupId = group.ParentGroupId;
            return parentGroupId.HasValue;
        }

        /// <summary>
        /// Reading Value throws InvalidOperationException when ParentGroupId is null, so callers
        /// should filter with HasParentGroup first.
        /// </summary>
        internal int GetParentGroupId(SourceGroup group)
        {
            int? parentGroupId = group.ParentGroupId;
            return parentGroupId.Value;
        }

        internal int FolderSortKey(SourceFolder folder)
        {
            return folder.FolderId;
        }
    }
}
