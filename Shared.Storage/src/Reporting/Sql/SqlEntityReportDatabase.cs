/*
 * Reads and deletes the stored entities of one named report, meaning its timeline, folders, groups
 * and group lists, from a SQL database. The statement text comes from an
 * ISqlEntityReportDatabaseProvider, and report rows are resolved through SqlReportingDatabase.
 * Each public read opens its own connection and first resolves the timeline publish key to a
 * report id. An unknown key yields an empty array instead of an exception. Timelines are served
 * from a shared SqlEntityReportCache, which is checked against the caller's report timestamp,
 * reloaded on mismatch and invalidated after a delete commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Reporting.Sql {
    /// <summary>
    /// Implements IEntityReportDatabase for a single report name. The private row mappers read
    /// columns by position, so the provider's SELECT lists must keep the column orders these
    /// mappers expect.
    /// </summary>
    public class SqlEntityReportDatabase : IEntityReportDatabase {
        /// <summary>
        /// Every report lookup, listing, delete and cache-populating query passes this name, so one
        /// instance never sees the reports stored under another name.
        /// </summary>
        private readonly string reportName;
        private readonly ISqlDatabase _database;
        private readonly SqlReportingDatabase _reportingDatabase;
        private readonly ISqlEntityReportDatabaseProvider _entityDatabaseProvider;
        /// <summary>
        /// Holds timeline and report pairs keyed by timeline publish key. This instance fills it in
        /// bulk through GetTimelinesAndReportsAsync, refreshes single entries in
        /// GetTimelineAndReportAsync, and removes entries in DeleteReportAsync.
        /// </summary>
        private readonly SqlEntityReportCache _entityReportCache;

        public SqlEntityReportDatabase(
            string reportName,
            ISqlDatabase database,
            SqlReportingDatabase reportingDatabase,
            ISqlEntityReportDatabaseProvider entityDatabaseProvider,
            SqlEntityReportCache entityReportCache)
        {
            this.reportName = reportName;
            _database = database;
            _reportingDatabase = reportingDatabase;
            _entityDatabaseProvider = entityDatabaseProvider;
            _entityReportCache = entityReportCache;
        }

        public async Task DeleteReportAsync(
            string timelinePublishKey,
            RandomSequence timestamp,
            CancellationToken cancellationToken) {
            // The report is marked deleted inside a transaction. The cache entry is removed only
            // after Commit returns, so a failed commit leaves the cached timeline in place.
            using var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false);
            await _reportingDatabase.MarkReportDeletedAsync(transaction, DateTime.UtcNow, reportName, timelinePublishKey, timestamp, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            _entityReportCache.Remove(timelinePublishKey);
        }

        /// <summary>
        /// Unwraps the Report from each SqlReport the reporting database returns for this report
        /// name and drops the SQL-side ids.
        /// </summary>
        public async Task<Report[]> GetReportsAsync(CancellationToken cancellationToken) {
            using(Profiler.Task("GetReports")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                return (await _reportingDatabase.GetReportsAsync(connection, reportName, cancellationToken).ConfigureAwait(false)).Select(s => s.Report).ToArray();
            }
        }

        /// <summary>
        /// Returns null when no report matches the publish key, because GetReportAsync yields null
        /// and the null-conditional passes it through.
        /// </summary>
        public async Task<Report> GetReportAsync(string timelinePublishKey, CancellationToken cancellationToken) {
            using(Profiler.Task("GetReport")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var sqlReport = await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false);
                return sqlReport?.Report;
            }
        }

        /// <summary>
        /// Returns the timeline that belongs to exactly the given report version. The cached copy
        /// is tried first, and the database is read only when the cached timestamp differs.
        /// </summary>
        public async Task<ReportTimeline> GetTimelineAsync(Report report, CancellationToken cancellationToken) {
            using(Profiler.Task("GetTimelineAsync")) {
                if(report == null) {
                    throw new ArgumentNullException(nameof(report));
                }
                // A report without a timestamp has no comparable version, so null is returned
                // before the cache is touched.
                if(report.Timestamp == null) {
                    return null;
                }
                // GetTimelinesAndReportsAsync is handed over as the loader, so it runs only if the
                // cache decides it must be filled.
                await _entityReportCache.EnsurePopulatedAsync(GetTimelinesAndReportsAsync, cancellationToken).ConfigureAwait(false);
                var timelineAndReport = _entityReportCache.Get(report.TimelinePublishKey);
                // object.Equals is used so that a null cached timestamp and a null report
                // timestamp compare without throwing. Any miss or difference in timestamp forces a
                // fresh read.
                if(timelineAndReport == null || !Equals(timelineAndReport.Item2?.Report?.Timestamp, report.Timestamp)) {
                    // GetTimelineAndReportAsync also writes the freshly read pair back into the
                    // cache, so later calls for the same version hit the cache.
                    timelineAndReport = await GetTimelineAndReportAsync(report.TimelinePublishKey, cancellationToken).ConfigureAwait(false);
                    // If the database still holds a different timestamp, or no longer holds the
                    // report, the caller's Report is stale and the call fails with
                    // DBConcurrencyException rather than returning a timeline for another version.
                    if(timelineAndReport == null || !Equals(timelineAndReport.Item2?.Report?.Timestamp, report.Timestamp)) {
                        throw new DBConcurrencyException($"Invalid report timestamp for '{report.ReportName}' report '{report.TimelineKey}'. Expected '{report.Timestamp.Format()}', but was '{timelineAndReport?.Item2?.Report?.Timestamp?.Format()}'.");
                    }
                }
                return timelineAndReport.Item1;
            }
        }

        /// <summary>
        /// A null folderIds means every folder of the report. Otherwise only the listed ids are
        /// read, in batches.
        /// </summary>
        public async Task<ReportFolder[]> GetFoldersAsync(
            string timelinePublishKey,
            int[] folderIds,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetFolders")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportFolder[0];
                }
                // The private readers are lazy iterators. ToArray runs them here, while the
                // connection from the using declaration is still open. Returning the iterator
                // unmaterialized would read from a disposed connection.
                return folderIds == null ? GetAllFolders(connection, reportId.Value, cancellationToken).ToArray() : GetFolders(connection, reportId.Value, folderIds, cancellationToken).ToArray();
            }
        }

        /// <summary>
        /// Reads every group of the report in one query with no id, key or folder filter.
        /// </summary>
        public async Task<ReportGroup[]> GetGroupsAsync(
            string timelinePublishKey,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupsByGroupIds")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroup[0];
                }
                return GetGroups(connection, reportId.Value, cancellationToken).ToArray();
            }
        }

        public async Task<ReportGroup[]> GetGroupsAsync(
            string timelinePublishKey,
            int[] groupIds,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupsByGroupIds")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroup[0];
                }
                return GetGroups(connection, reportId.Value, groupIds, cancellationToken).ToArray();
            }
        }

        /// <summary>
        /// Groups are stored by a hash of their key. The keys are hashed with
        /// ReportHelper.CreateKeyHash before querying, and a null groupKeys array throws from
        /// Select.
        /// </summary>
        public async Task<ReportGroup[]> GetGroupsAsync(
            string timelinePublishKey,
            string[] groupKeys,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupsByGroupKeys")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroup[0];
                }
                return GetGroups(connection, reportId.Value, groupKeys.Select(ReportHelper.CreateKeyHash).ToArray(), cancellationToken).ToArray();
            }
        }

        /// <summary>
        /// Reads the groups that belong to any of the given folder ids.
        /// </summary>
        public async Task<ReportGroup[]> GetGroupsByFolderIdsAsync(
            string timelinePublishKey,
            int[] folderIds,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupsByFolderIdsAsync")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroup[0];
                }
                return GetGroupsByFolderIds(connection, reportId.Value, folderIds, cancellationToken).ToArray();
            }
        }
        
        /// <summary>
        /// Loads all group lists of the report together with their ordered group ids.
        /// </summary>
        public async Task<ReportGroupList[]> GetGroupListsAsync(
            string timelinePublishKey,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupListsByGroupListIds")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroupList[0];
                }
                return GetGroupLists(connection, reportId.Value, cancellationToken).ToArray();
            }
        }

        public async Task<ReportGroupList[]> GetGroupListsAsync(
            string timelinePublishKey,
            int[] groupListIds,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupListsByGroupListIds")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroupList[0];
                }
                return GetGroupLists(connection, reportId.Value, groupListIds, cancellationToken).ToArray();
            }
        }

        /// <summary>
        /// Group-list keys are hashed the same way as group keys before lookup.
        /// </summary>
        public async Task<ReportGroupList[]> GetGroupListsAsync(
            string timelinePublishKey,
            string[] groupListKeys,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupListsByKeys")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroupList[0];
                }
                return GetGroupLists(connection, reportId.Value, groupListKeys.Select(ReportHelper.CreateKeyHash).ToArray(), cancellationToken).ToArray();
            }
        }

        /// <summary>
        /// Works in two passes. First it finds the group-list items of every list that contains any
        /// of the given group ids. Then it loads those lists by id and attaches the collected group
        /// ids.
        /// </summary>
        public async Task<ReportGroupList[]> GetGroupListsContainingGroupIdsAsync(
            string timelinePublishKey,
            int[] groupIds,
            CancellationToken cancellationToken) {
            using(Profiler.Task("GetGroupListsContainingGroupIds")) {
                using var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
                var reportId = (await GetReportAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false))?.ReportId;
                if(!reportId.HasValue) {
                    return new ReportGroupList[0];
                }
                // Maps group-list id to its ordered group ids. A list found in more than one batch
                // is written again with the same key, so it still appears once.
                var groupIdsByGroupListId = new Dictionary<int, int[]>();
                // Ids are de-duplicated and sent in chunks of up to 100 parameters named GroupId0,
                // GroupId1 and so on. The index restarts at 0 in each chunk, so 250 ids give three
                // queries that each reuse names from GroupId0.
                foreach(var batch in groupIds.Distinct().Batch(100)) {
                    var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"GroupId{i}", id)).ToArray();
                    GetGroupListItems(
                        connection,
                        _entityDatabaseProvider.GetGroupListItemsForGroupListsContainingGroupIdsSql(queryParameters.Select(p => p.Name)),
                        queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray())
                        .Each(kv => { groupIdsByGroupListId[kv.Key] = kv.Value; });
                }
                // Only lists found in the first pass are loaded. If no list contains the ids, no
                // second query runs and an empty array is returned.
                var groupLists = new List<ReportGroupList>();
                foreach(var batch in groupIdsByGroupListId.Keys.Batch(100)) {
                    var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"GroupListId{i}", id)).ToArray();
                    // Passing null as the key-hash argument limits the group-list query to the id
                    // parameters of this batch.
                    connection.EnumerateValues(
                        _entityDatabaseProvider.GetGroupListsSql(queryParameters.Select(p => p.Name), null),
                        queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray())
                        .Each(r => {
                            groupLists.Add(CreateGroupList(r, groupIdsByGroupListId));
                        });
                }
                return groupLists.ToArray();
            }
        }

        /// <summary>
        /// Runs the five cleanup statements for the report in a fixed order, timeline, folder,
        /// group, group list, then group list item. Each statement is repeated until it deletes
        /// nothing before the next one starts.
        /// </summary>
        public async Task CollectGarbageAsync(int reportId, CancellationToken cancellationToken) {
            await CollectGarbageAsync(reportId, _entityDatabaseProvider.CollectTimelineGarbageSql(), cancellationToken).ConfigureAwait(false);
            await CollectGarbageAsync(reportId, _entityDatabaseProvider.CollectFolderGarbageSql(), cancellationToken).ConfigureAwait(false);
            await CollectGarbageAsync(reportId, _entityDatabaseProvider.CollectGroupGarbageSql(), cancellationToken).ConfigureAwait(false);
            await CollectGarbageAsync(reportId, _entityDatabaseProvider.CollectGroupListGarbageSql(), cancellationToken).ConfigureAwait(false);
            await CollectGarbageAsync(reportId, _entityDatabaseProvider.CollectGroupListItemGarbageSql(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Loader for the cache. Inside one transaction it reads every report of this name and
        /// every timeline, then pairs each report with the timeline whose report id matches.
        /// </summary>
        private async Task<Tuple<ReportTimeline, SqlReport>[]> GetTimelinesAndReportsAsync(CancellationToken cancellationToken) {
            using(Profiler.Task("GetTimelinesAndReports")) {
                using var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false);
                var sqlReports = await _reportingDatabase.GetReportsAsync(transaction, reportName, cancellationToken).ConfigureAwait(false);
                // With no reports, the transaction is disposed without a commit and an empty array
                // is returned.
                if(!sqlReports.Any()) {
                    return new Tuple<ReportTimeline, SqlReport>[0];
                }
                // The timelines query returns the report id in column 0 and the timeline fields
                // from column 1, which is why CreateTimeline gets offset 1. ToDictionary throws if
                // two rows carry the same report id.
                var timelines = transaction.EnumerateValues(_entityDatabaseProvider.GetTimelinesSql(), Array.Empty<DbQueryParameter>())
                    .ToDictionary(r => r[0].AsInt32(), r => CreateTimeline(r, 1));
                transaction.Commit();
                // A report with no timeline row is paired with a null timeline, because
                // GetValueOrDefault returns null for a missing key.
                return sqlReports.Select(r => Tuple.Create(timelines.GetValueOrDefault(r.ReportId), r)).ToArray();
            }
        }

        /// <summary>
        /// Reads one report and its timeline in a single transaction and refreshes the cache entry.
        /// It returns null, and caches nothing, when the publish key matches no report.
        /// </summary>
        private async Task<Tuple<ReportTimeline, SqlReport>> GetTimelineAndReportAsync(string timelinePublishKey, CancellationToken cancellationToken) {
            using(Profiler.Task("GetTimelineAndReport")) {
                using var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false);
                var report = await GetReportAsync(transaction, timelinePublishKey, cancellationToken).ConfigureAwait(false);
                if(report == null) {
                    return null;
                }
                // Select with the two-argument CreateTimeline uses the index overload, so the row
                // index becomes the column offset. FirstOrDefault builds only the first row, at
                // index 0, so the single-timeline query must put the timeline fields from column 0
                // with no leading report id.
                var timeline = transaction.EnumerateValues(
                    _entityDatabaseProvider.GetTimelineSql(),
                    new[] { DbQueryParameter.Create("ReportId", report.ReportId) }
                ).Select(CreateTimeline).FirstOrDefault();
                transaction.Commit();
                // The cache is refreshed even when timeline is null, which records that the report
                // currently has no timeline row.
                _entityReportCache.Set(report, timeline);
                return Tuple.Create(timeline, report);
            }
        }

        /// <summary>
        /// Lazy iterator. The cancellation checks run on the first MoveNext, not when the method is
        /// called, and again before each batch query.
        /// </summary>
        private IEnumerable<ReportFolder> GetFolders(
            IDatabaseConnection connection,
            int reportId,
            int[] folderIds,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in folderIds.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                // Parameter names come from the position inside the batch, FolderId0 to
                // FolderId99. The provider builds the IN list from these same names, and ReportId
                // is appended to scope the query.
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"FolderId{i}", id)).ToArray();
                var folders = connection.EnumerateValues(
                    _entityDatabaseProvider.GetFoldersSql(queryParameters.Select(p => p.Name)),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()
                ).Select(CreateFolder);
                foreach(var folder in folders) {
                    yield return folder;
                }
            }
        }

        /// <summary>
        /// Passing null to GetFoldersSql yields the statement for every folder of the report, so
        /// only ReportId is bound.
        /// </summary>
        private IEnumerable<ReportFolder> GetAllFolders(
            IDatabaseConnection connection,
            int reportId,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            var folders = connection.EnumerateValues(
                _entityDatabaseProvider.GetFoldersSql(null),
                new[] { DbQueryParameter.Create("ReportId", reportId) }
            ).Select(CreateFolder);
            foreach(var folder in folders) {
                yield return folder;
            }
        }

        /// <summary>
        /// The three GetGroupsSql arguments are id, key-hash and folder-id parameter names. All
        /// null selects every group of the report.
        /// </summary>
        private IEnumerable<ReportGroup> GetGroups(
            IDatabaseConnection connection,
            int reportId,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            var groups = connection.EnumerateValues(
                _entityDatabaseProvider.GetGroupsSql(null, null, null),
                new[] { DbQueryParameter.Create("ReportId", reportId) }
            ).Select(CreateGroup);
            foreach(var group in groups) {
                yield return group;
            }
        }

        private IEnumerable<ReportGroup> GetGroups(
            IDatabaseConnection connection,
            int reportId,
            int[] groupIds,
            CancellationToken cancellationToken) {
            // A null groupIds throws from Distinct when enumeration starts, and an empty array
            // produces no query and no groups.
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in groupIds.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"GroupId{i}", id)).ToArray();
                var groups = connection.EnumerateValues(
                    _entityDatabaseProvider.GetGroupsSql(queryParameters.Select(p => p.Name), null, null),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()
                ).Select(CreateGroup);
                foreach(var group in groups) {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// The keyHashes are already hashed keys. They go in the second GetGroupsSql slot with
        /// parameters named KeyHash0, KeyHash1 and so on.
        /// </summary>
        private IEnumerable<ReportGroup> GetGroups(
            IDatabaseConnection connection,
            int reportId,
            string[] keyHashes,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in keyHashes.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"KeyHash{i}", id)).ToArray();
                var groups = connection.EnumerateValues(
                    _entityDatabaseProvider.GetGroupsSql(null, queryParameters.Select(p => p.Name), null),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()
                ).Select(CreateGroup);
                foreach(var group in groups) {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// Folder-id names go in the third GetGroupsSql slot, so groups are filtered by the folder
        /// they belong to.
        /// </summary>
        private IEnumerable<ReportGroup> GetGroupsByFolderIds(
            IDatabaseConnection connection,
            int reportId,
            int[] folderIds,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in folderIds.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"FolderId{i}", id)).ToArray();
                var groups = connection.EnumerateValues(
                    _entityDatabaseProvider.GetGroupsSql(null, null, queryParameters.Select(p => p.Name)),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()
                ).Select(CreateGroup);
                foreach(var group in groups) {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// The item map for every list of the report is read before the list rows, so
        /// CreateGroupList can look up each list's group ids while the rows stream.
        /// </summary>
        private IEnumerable<ReportGroupList> GetGroupLists(
            IDatabaseConnection connection,
            int reportId,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            var groupListItemBatch = GetGroupListItems(
                connection,
                _entityDatabaseProvider.GetGroupListItemsSql(null),
                new[] { DbQueryParameter.Create("ReportId", reportId) }
            );
            var groupLists = connection.EnumerateValues(
                _entityDatabaseProvider.GetGroupListsSql(null, null),
                new[] { DbQueryParameter.Create("ReportId", reportId) }
            ).Select(row => CreateGroupList(row, groupListItemBatch));
            foreach(var groupList in groupLists) {
                yield return groupList;
            }
        }

        /// <summary>
        /// Each batch issues two queries with the same GroupListId parameter names, one for the
        /// items and one for the list rows. AppendItem builds a separate parameter array for each
        /// query.
        /// </summary>
        private IEnumerable<ReportGroupList> GetGroupLists(
            IDatabaseConnection connection,
            int reportId,
            int[] groupListIds,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in groupListIds.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"GroupListId{i}", id)).ToArray();
                var groupListItemBatch = GetGroupListItems(
                    connection,
                    _entityDatabaseProvider.GetGroupListItemsSql(queryParameters.Select(p => p.Name)),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray());
                var groupLists = connection.EnumerateValues(
                    _entityDatabaseProvider.GetGroupListsSql(queryParameters.Select(p => p.Name), null),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()
                ).Select(row => CreateGroupList(row, groupListItemBatch));
                foreach(var groupList in groupLists) {
                    yield return groupList;
                }
            }
        }

        /// <summary>
        /// Lookup by key hash cannot know the list ids in advance, so the list rows are read first
        /// and their ids then drive the item query.
        /// </summary>
        private IEnumerable<ReportGroupList> GetGroupLists(
            IDatabaseConnection connection,
            int reportId,
            string[] keyHashes,
            CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            foreach(var batch in keyHashes.Distinct().Batch(100)) {
                cancellationToken.ThrowIfCancellationRequested();
                var queryParameters = batch.Select((id, i) => DbQueryParameter.Create($"KeyHash{i}", id)).ToArray();
                // The rows are materialized because they are used twice, once to collect ids and
                // once to build the lists.
                var rows = connection.EnumerateValues(
                    _entityDatabaseProvider.GetGroupListsSql(null, queryParameters.Select(p => p.Name)),
                    queryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray()).ToArray();
                // No list matched these hashes, so no item query is issued for the batch.
                if(rows.Length == 0) {
                    continue;
                }
                // Column 0 of a group-list row is its id. The ids are renamed GroupListId0 and
                // onward to bind the item query.
                var groupListIdQueryParameters = rows.Select(r => r[0].AsInt32()).ToArray().Select((id, i) => DbQueryParameter.Create($"GroupListId{i}", id)).ToArray();
                var groupListItemBatch = GetGroupListItems(
                    connection,
                    _entityDatabaseProvider.GetGroupListItemsSql(groupListIdQueryParameters.Select(p => p.Name)),
                    groupListIdQueryParameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray());
                var groupLists = rows.Select(row => CreateGroupList(row, groupListItemBatch));
                foreach(var groupList in groupLists) {
                    yield return groupList;
                }
            }
        }

        /// <summary>
        /// Expects rows of group-list id, group id and display order, in that order. Rows (7,30,2),
        /// (7,10,1) and (9,5,0) become {7: [10,30], 9: [5]}, grouped by list and sorted by display
        /// order. Lists with no rows are absent from the map.
        /// </summary>
        private Dictionary<int, int[]> GetGroupListItems(
            IDatabaseConnection connection,
            string sql,
            DbQueryParameter[] queryParameters) {
            return connection.EnumerateValues(
                sql,
                queryParameters
            ).Select(r => new {
                GroupListId = r[0].AsInt32(),
                GroupId = r[1].AsInt32(),
                DisplayOrder = r[2].AsInt32()
            }).GroupBy(x => x.GroupListId).ToDictionary(g => g.Key, g => g.OrderBy(x => x.DisplayOrder).Select(x => x.GroupId).ToArray());
        }

        /// <summary>
        /// Reads ten consecutive columns starting at offset. Both schema versions are parsed with
        /// System.Version, which throws on text that is not a valid version, and the last column is
        /// JSON deserialized into an ExpandoObject.
        /// </summary>
        private ReportTimeline CreateTimeline(object[] r, int offset) {
            return new ReportTimeline {
                TimelineKey = r[offset + 0].AsString(),
                PublishKey = r[offset + 1].AsString(),
                Name = r[offset + 2].AsString(),
                SchemaName = r[offset + 3].AsString(),
                SchemaVersion = new Version(r[offset + 4].AsString()),
                BaseSchemaName = r[offset + 5].AsString(),
                BaseSchemaVersion = new Version(r[offset + 6].AsString()),
                OwnerId = r[offset + 7].AsInt32(),
                EnvironmentId = r[offset + 8].AsString(),
                Other = JsonConvert.DeserializeObject<ExpandoObject>(r[offset + 9].AsString())
            };
        }

        /// <summary>
        /// Column layout: id, key, name, color, source id, then two integers that together form
        /// CurrentChangeId, and JSON for Other in column 7.
        /// </summary>
        private static ReportFolder CreateFolder([NotNull] object[] row) {
            return new ReportFolder {
                FolderId = row[0].AsInt32(),
                Key = row[1].AsString(),
                Name = row[2].AsString(),
                Color = row[3].AsString(),
                SourceId = row[4].AsString(),
                CurrentChangeId = new RandomSequence(row[5].AsInt32(), row[6].AsInt32()),
                Other = JsonConvert.DeserializeObject<ExpandoObject>(row[7].AsString())
            };
        }

        /// <summary>
        /// Seventeen positional columns. The folder id, billable flag and common id use nullable
        /// readers, while the two icons are read as byte arrays.
        /// </summary>
        private ReportGroup CreateGroup([NotNull] object[] row) {
            return new ReportGroup {
                GroupId = row[0].AsInt32(),
                ReportGroupType = row[1].AsByte(),
                KeyHash = row[2].AsString(),
                Key = row[3].AsString(),
                Name = row[4].AsString(),
                Color = row[5].AsString(),
                SkipColor = row[6].AsBoolean(),
                Icon16 = row[7].AsByteArray(),
                Icon32 = row[8].AsByteArray(),
                FolderId = row[9].AsNullableInt32(),
                GroupType = row[10].AsString(),
                IsBillable = row[11].AsNullableBoolean(),
                CommonId = row[12].AsNullableInt32(),
                SourceId = row[13].AsString(),
                CurrentChangeId = new RandomSequence(row[14].AsInt32(), row[15].AsInt32()),
                Other = JsonConvert.DeserializeObject<ExpandoObject>(row[16].AsString())
            };
        }

        /// <summary>
        /// GroupIds comes from the item map by the row's id. A list with no items gets an empty
        /// array rather than null.
        /// </summary>
        private ReportGroupList CreateGroupList([NotNull] object[] row, Dictionary<int, int[]> groupIdsbyGroupListId) {
            return new ReportGroupList {
                GroupListId = row[0].AsInt32(),
                ReportGroupType = row[1].AsByte(),
                KeyHash = row[2].AsString(),
                Key = row[3].AsString(),
                Name = row[4].AsString(),
                Color = row[5].AsString(),
                IsBillable = row[6].AsNullableBoolean(),
                CommonId = row[7].AsNullableInt32(),
                GroupIds = groupIdsbyGroupListId.GetValueOrDefault(row[0].AsInt32()) ?? new int[0],
                SourceId = row[8].AsString(),
                CurrentChangeId = new RandomSequence(row[9].AsInt32(), row[10].AsInt32()),
                Other = JsonConvert.DeserializeObject<ExpandoObject>(row[11].AsString())
            };
        }

        /// <summary>
        /// Takes IDatabaseQueryable so the same lookup runs on a plain connection in the read
        /// methods and inside a transaction in GetTimelineAndReportAsync.
        /// </summary>
        private async Task<SqlReport> GetReportAsync(IDatabaseQueryable queryable, string timelinePublishKey, CancellationToken cancellationToken) {
            using(Profiler.Task("DoGetReport")) {
                cancellationToken.ThrowIfCancellationRequested();
                return await _reportingDatabase.GetReportAsync(queryable, reportName, timelinePublishKey, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Executes one cleanup statement repeatedly, each time in its own committed transaction,
        /// until a run affects zero rows.
        /// </summary>
        private async Task CollectGarbageAsync(int reportId, string collectGarbageSql, CancellationToken cancellationToken) {
            while(!cancellationToken.IsCancellationRequested) {
                using var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false);
                // Checked again after opening the transaction, so a cancellation that arrives
                // while waiting does not execute the statement.
                cancellationToken.ThrowIfCancellationRequested();
                var affected = await transaction.ExecuteNonQueryAsync(
                    collectGarbageSql,
                    new[] { DbQueryParameter.Create("ReportId", reportId) },
                    cancellationToken
                ).ConfigureAwait(false);
                transaction.Commit();
                // Zero affected rows means nothing is left for this statement. Any positive count
                // loops again for another pass.
                if(affected == 0) {
                    break;
                }
            }
            // When the loop exits because cancellation was requested, this throws
            // OperationCanceledException, so the caller does not take an interrupted cleanup for a
            // finished one.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
