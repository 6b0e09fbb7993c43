/*
 * Resolves report groups and group lists to shared common rows, and reads report data back for the
 * activity report's SQL store. The two Create...Updates methods take the groups or lists a
 * ReportUpdate creates or updates and derive a common key from each cached entity. They look those
 * keys up through the batched Get...Ids iterators and return one entry per key, carrying any
 * stored CommonId. The Enumerate... iterators page stored common rows out by key hash or common
 * id. The report-id helpers map timeline publish keys to report ids, and activities overlapping a
 * time window are streamed to a callback batch by batch.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Reporting.Generator;
using Shared.Storage.Reporting.Sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    public partial class SqlActivityReportDatabase : IActivityReportDatabase
    {
        /// <summary>
        /// Builds one common-group entry per distinct common key for the groups this update creates
        /// or updates, filling CommonId from rows already stored under that key.
        /// </summary>
        private ActivityReportCommonGroup[] CreateCommonGroupUpdates(IDatabaseTransaction transaction,
            ReportUpdate update, CancellationToken cancellationToken)
        {
            // Every id here must be present in update.EntityCache.GroupCache, since the indexer
            // below is used without a check. An id listed in both CreateGroups and UpdateGroups
            // would make ToDictionary throw on the duplicate key.
            var groupIds = update.CreateGroups.Concat(update.UpdateGroups).Select(g => g.GroupId).ToArray();
            if (!groupIds.Any())
            {
                // Nothing to resolve, so no query is sent.
                return new ActivityReportCommonGroup[0];
            }

            var commonGroupKeyByGroupId = groupIds
                .ToDictionary(id => id, id => new ActivityReportCommonKey(update.EntityCache.GroupCache[id]));

            // One lookup over all keys at once, consumed eagerly here so the lazy iterator runs
            // inside this transaction.
            var commonGroupIds = GetCommonGroupIds(transaction, commonGroupKeyByGroupId.Values.ToArray(), cancellationToken)
                .ToDictionary();

            return groupIds.Select(id => new
                {
                    Group = update.EntityCache.GroupCache[id],
                    CommonGroupKey = commonGroupKeyByGroupId[id],
                    CommonGroupId = commonGroupIds.GetValueOrDefault(commonGroupKeyByGroupId[id])
                })
                .Select(x => new ActivityReportCommonGroup
                {
                    CommonId = x.CommonGroupId,
                    CommonKey = x.CommonGroupKey,
                    GroupType = x.Group.GroupType,
                    Key = x.Group.Key,
                    Name = x.Group.Name,
                    IsBillable = x.Group.IsBillable,
                    Color = x.Group.Color,
                    Icon16 = x.Group.Icon16,
                    Icon32 = x.Group.Icon32
                })
                .GroupBy(g => g.CommonKey)
                .Select(g => g.Last())
                .ToArray();
        }

        /// <summary>
        /// Same flow as CreateCommonGroupUpdates, applied to group lists and GroupListCache.
        /// </summary>
        private ActivityReportCommonGroupList[] CreateCommonGroupListUpdates(IDatabaseTransaction transaction,
            ReportUpdate update, CancellationToken cancellationToken)
        {
            var groupListIds = update.CreateGroupLists.Concat(update.UpdateGroupLists)
                .Select(g => g.GroupListId).ToArray();
            if (!groupListIds.Any())
            {
                return new ActivityReportCommonGroupList[0];
            }

            var commonKeyByGroupListId = groupListIds
                .ToDictionary(id => id, id => new ActivityReportCommonKey(update.EntityCache.GroupListCache[id]));

            var commonGroupListIds = GetCommonGroupListIds(transaction, commonKeyByGroupListId.Values.ToArray(),
                    cancellationToken)
                .ToDictionary();

            return groupListIds.Select(id => new
                {
                    GroupList = update.EntityCache.GroupListCache[id],
                    CommonKey = commonKeyByGroupListId[id],
                    CommonGroupListId = commonGroupListIds.GetValueOrDefault(commonKeyByGroupListId[id])
                })
                .Select(x => new ActivityReportCommonGroupList
                {
                    CommonId = x.CommonGroupListId,
                    CommonKey = x.CommonKey,
                    Key = x.GroupList.Key,
                    Name = x.GroupList.Name,
                    Color = x.GroupList.Color,
                    IsBillable = x.GroupList.IsBillable,
                })
                .GroupBy(g => g.CommonKey)
                .Select(g => g.Last())
                .ToArray();
        }

        /// <summary>
        /// The queryIndex suffix keeps parameter names unique when several key sets share one
        /// command. For example, index 3 gives ReportId3, Hour3, DayOfWeek3 and CommonId3, while a
        /// null index interpolates as empty and gives the bare names. DayOfWeek is emitted only
        /// when a day is supplied.
        /// </summary>
        private static IEnumerable<DbQueryParameter> GetKeyParameters(int reportId, DateTime hour, int? dayOfWeek, int commonId, int? queryIndex)
        {
            yield return DbQueryParameter.Create($"ReportId{queryIndex}", reportId);
            yield return DbQueryParameter.Create($"Hour{queryIndex}", hour);
            if (dayOfWeek != null)
            {
                yield return DbQueryParameter.Create($"DayOfWeek{queryIndex}", dayOfWeek);
            }
            yield return DbQueryParameter.Create($"CommonId{queryIndex}", commonId);
        }

        /// <summary>
        /// Lazy iterator: nothing, including the first cancellation check, runs until enumeration
        /// starts. Keys are split by ReportGroupType so each query filters on one type.
        /// </summary>
        private IEnumerable<KeyValuePair<ActivityReportCommonKey, int>> GetCommonGroupIds(IDatabaseTransaction transaction, ActivityReportCommonKey[] keys, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var byGroupType = keys.GroupBy(k => k.ReportGroupType, k => k.KeyHash);
            foreach (var groupTypeKeyHashes in byGroupType)
            {
                // Duplicate hashes are dropped before batching so the parameter count per command
                // stays within SqlSettings.ParameterBatchSize.
                foreach (var batch in groupTypeKeyHashes.Distinct().Batch(SqlSettings.ParameterBatchSize))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Names restart at KeyHash0 for each batch because every batch is a separate
                    // command.
                    var parameters = batch.Select((kh, i) => DbQueryParameter.Create($"KeyHash{i}", kh)).ToArray();

                    var values = transaction.EnumerateValues(
                        _activityDatabaseProvider.GetCommonGroupIdsSql(parameters.Select(p => p.Name)),
                        parameters.AppendItem(DbQueryParameter.Create("ReportGroupType", groupTypeKeyHashes.Key)).ToArray()
                    );

                    foreach (var v in values)
                    {
                        // Column 0 is read as the common id and column 1 as the key hash, and the
                        // key is rebuilt from the current group type plus that hash.
                        yield return new KeyValuePair<ActivityReportCommonKey, int>(
                            new ActivityReportCommonKey(groupTypeKeyHashes.Key, v[1].AsString()),
                            v[0].AsInt32()
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetCommonGroupIds but runs the group-list SQL; keys are still split by
        /// ReportGroupType.
        /// </summary>
        private IEnumerable<KeyValuePair<ActivityReportCommonKey, int>> GetCommonGroupListIds(IDatabaseTransaction transaction, ActivityReportCommonKey[] keys, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var byGroupType = keys.GroupBy(k => k.ReportGroupType, k => k.KeyHash);
            foreach (var groupTypeKeyHashes in byGroupType)
            {
                foreach (var batch in groupTypeKeyHashes.Distinct().Batch(SqlSettings.ParameterBatchSize))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var parameters = batch.Select((kh, i) => DbQueryParameter.Create($"KeyHash{i}", kh)).ToArray();

                    var values = transaction.EnumerateValues(
                        _activityDatabaseProvider.GetCommonGroupListIdsSql(parameters.Select(p => p.Name)),
                        parameters.AppendItem(DbQueryParameter.Create("ReportGroupType", groupTypeKeyHashes.Key)).ToArray()
                    );

                    foreach (var v in values)
                    {
                        yield return new KeyValuePair<ActivityReportCommonKey, int>(
                            new ActivityReportCommonKey(groupTypeKeyHashes.Key, v[1].AsString()),
                            v[0].AsInt32()
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Because this is an iterator, the null check fires on first enumeration rather than at
        /// the call.
        /// </summary>
        private IEnumerable<ActivityReportCommonGroup> EnumerateCommonGroups(IDatabaseConnection connection, ReportGroupType groupType, IEnumerable<string> keyHashes)
        {
            if (keyHashes == null) throw new ArgumentNullException(nameof(keyHashes));

            foreach (var batch in keyHashes.Batch(SqlSettings.ParameterBatchSize))
            {
                // The batch values and the group type, narrowed to a byte, go straight to the SQL
                // builder, and no query parameters are passed.
                var groupRows = connection.EnumerateValues(_activityDatabaseProvider.GetGroupReportCommonGroupsSql(batch, (byte)groupType));
                foreach (var group in groupRows.Select(ActivityReportCommonGroup.Create))
                {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// Pages by common id in fixed batches of 50, mapping each row through
        /// ActivityReportCommonGroup.Create.
        /// </summary>
        private IEnumerable<ActivityReportCommonGroup> EnumerateCommonGroups(IDatabaseConnection connection, IEnumerable<int> commonIds)
        {
            if (commonIds == null) throw new ArgumentNullException(nameof(commonIds));

            foreach (var batch in commonIds.Batch(50))
            {
                var groupRows = connection.EnumerateValues(
                    _activityDatabaseProvider.GetGroupReportCommonGroupsSql(batch)
                );
                foreach (var row in groupRows.Select(ActivityReportCommonGroup.Create))
                {
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Same paging as the common-id overload of EnumerateCommonGroups, for group lists.
        /// </summary>
        private IEnumerable<ActivityReportCommonGroupList> EnumerateCommonGroupLists(IDatabaseConnection connection, IEnumerable<int> commonIds)
        {
            if (commonIds == null) throw new ArgumentNullException(nameof(commonIds));

            foreach (var batch in commonIds.Batch(50))
            {
                var groupListRows = connection.EnumerateValues(
                    _activityDatabaseProvider.GetCommonGroupListSql(batch)
                );
                foreach (var row in groupListRows.Select(ActivityReportCommonGroupList.Create))
                {
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Resolved once per process from the generator type and used to scope timeline-key lookups
        /// to this report.
        /// </summary>
        private static readonly string ReportName = ReportNames.Get<ActivityReportGenerator>();

        private async Task<int?> GetReportIdAsync(IDatabaseConnection connection, string timelinePublishKey, CancellationToken cancellationToken)
        {
            var reportIds = await GetReportIdsAsync(connection, new[] { timelinePublishKey }, cancellationToken).ConfigureAwait(false);
            // Returns null when no report matches. Single throws if the one key resolves to more
            // than one report id.
            return reportIds.Any() ? reportIds.Single() : (int?)null;
        }

        private async Task<int[]> GetReportIdsAsync(IDatabaseConnection connection, string[] timelinePublishKeys, CancellationToken cancellationToken)
        {
            return (await GetTimelinePublishKeysByReportIdsAsync(connection, timelinePublishKeys, cancellationToken).ConfigureAwait(false)).Keys.ToArray();
        }

        private Task<Dictionary<int, string>> GetTimelinePublishKeysByReportIdsAsync(IDatabaseConnection connection,
            string[] timelinePublishKeys, CancellationToken cancellationToken)
        {
            // Delegates to the shared reporting database, scoped by ReportName.
            return _reportingDatabase.GetTimelinePublishKeysByReportIdsAsync(connection, ReportName, timelinePublishKeys, null, cancellationToken);
        }

        /// <summary>
        /// Streams activities for the given reports in batches of batchSize and hands each filtered
        /// batch to onBatchReady.
        /// </summary>
        private async Task EnumerateActivitiesWithTimelinePublishKeysAsync(IDatabaseConnection connection,
            Dictionary<int, string> timelinePublishKeysByReportId, DateTime? fromTime, DateTime? toTime,
            Func<IReadOnlyList<ActivityReportActivityWithTimelinePublishKey>, CancellationToken, Task> onBatchReady,
            int batchSize,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Column 0 of each row is the report id used to pick its publish key. A row whose id
            // is missing from the dictionary makes the indexer throw.
            await connection.EnumerateValuesInBatchesAsync(
                _activityDatabaseProvider.GetActivitiesByDateTimeRangeSql(timelinePublishKeysByReportId.Keys,
                    fromTime, toTime), batchSize, (batch, ct) =>
                    onBatchReady(batch
                        .Select(b => CreateActivityWithTimelinePublishKey(timelinePublishKeysByReportId[b[0].AsInt32()], b))
                        .Where(r => toTime == null || r.ActivityReportActivity.StartTime.DateTime < toTime)
                        .Where(r => fromTime == null || r.ActivityReportActivity.EndTime.DateTime > fromTime)
                        .ToArray(),
                        ct
                    ), cancellationToken).ConfigureAwait(false);
        }
    }
}
