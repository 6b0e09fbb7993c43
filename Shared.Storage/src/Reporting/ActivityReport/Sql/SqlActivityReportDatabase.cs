/*
 * Resolves activity report common groups by key hash and sums time for groups of reports, with a
 * cache in front of the database for group lookups. Each public method opens its own connection,
 * usually turns timeline publish keys into report ids first, then runs provider-built SQL in
 * batches of report ids and merges the rows in memory. GetHourQueryByTableWithParameters turns the
 * hour ranges for each table into named from/to parameters. Its dictionary goes to the SQL builder
 * and its flat array goes with the query, so both must come from the same call. Groups loaded from
 * the database are written back to the cache.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Helpers;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;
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
        /// Each key is hashed and looked up in the cache, and only the misses are sent to the
        /// database in one query. The result is built from dictionary values, so it is not in the
        /// order of the input keys.
        /// </summary>
        public async Task<ActivityReportCommonGroup[]> GetCommonGroupsAsync(ReportGroupType groupType, IEnumerable<string> keys, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetCommonGroups (groupType)"))
            {
                // A null key sequence throws before the cache or database is touched.
                if (keys == null)
                    throw new ArgumentNullException(nameof(keys));

                var notCachedKeyHashes = new List<string>();

                // Keyed by key hash, so that cached and loaded groups share one slot per hash.
                var groups = new Dictionary<string, ActivityReportCommonGroup>();
                // Distinct keeps a key given twice (the same hash twice) from reaching Add twice.
                foreach (var keyHash in keys.Select(ReportHelper.CreateKeyHash).Distinct())
                {
                    // The cache key pairs the group type byte with the hash, so the same key under
                    // two group types gives two separate entries.
                    var group = _activityReportCache.GetCommonGroupByKey(new ActivityReportCommonKey((byte)groupType, keyHash));
                    if (group == null)
                        notCachedKeyHashes.Add(keyHash);
                    else
                        groups.Add(keyHash, group);
                }

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    // ToArray reads every row before the dictionary or the cache is changed.
                    EnumerableHelper.Each(EnumerateCommonGroups(connection, groupType, notCachedKeyHashes).ToArray(), group =>
                    {
                        // A row whose hash is already in the result is skipped. A duplicate row
                        // therefore neither throws in Add nor overwrites the cache a second time.
                        if (!groups.ContainsKey(group.CommonKey.KeyHash))
                        {
                            groups.Add(group.CommonKey.KeyHash, group);
                            _activityReportCache.UpdateCommonGroup(group);
                        }
                    });

                    return groups.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Each result row takes its two leading values from columns 1 and 0. returnColumn decides
        /// whether a third column (publish key, hour of day or date) is read as well.
        /// </summary>
        public async Task<QueryTimeRow[]> GetQueryTimesAsync(string[] timelinePublishKeys, int[] commonIds, Date fromDate, Date toDate, int[] hoursOfDay, DayOfWeek[] daysOfWeek,
            int shiftDayStart, QueryTimeColumn returnColumn, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetQueryTimes"))
            {
                var result = new List<QueryTimeRow>();

                // An empty key array returns before a connection is opened. A null commonIds is
                // not treated as empty and is passed on to the SQL builder.
                if (!timelinePublishKeys.Any() || commonIds?.Length == 0)
                    return new QueryTimeRow[0];

                // The hour query is split by days whenever weekdays are filtered, or the result is
                // grouped per hour of day or per date.
                var splitByDays = !daysOfWeek.IsAllDaysOfWeek() || returnColumn is QueryTimeColumn.HourOfDay || returnColumn is QueryTimeColumn.Date;
                var hourQueryByTable = _commonReportingQueries.GetHourQueryByTable(fromDate, toDate, splitByDays, shiftDayStart);

                var selectAndGroupByColumns = GetSelectAndGroupByColumns(returnColumn);

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var timelinePublishKeyByReportId = await GetTimelinePublishKeysByReportIdsAsync(connection, timelinePublishKeys, cancellationToken).ConfigureAwait(false);

                    // The indexer throws KeyNotFoundException if a returned report id is missing
                    // from the map. The lookup is only used for the TimelinePublishKey column.
                    var createQueryTimeRow = GetCreateQueryTimeRowFunc(returnColumn, id => timelinePublishKeyByReportId[id]);

                    // The parameters are built once and reused for every batch, because all
                    // batches share the same hour ranges.
                    var hourQueryByTableWithParameters = GetHourQueryByTableWithParameters(hourQueryByTable);

                    // The statement covers at most 100 report ids. Rows from all batches are
                    // appended as they come, with no merging across batches.
                    foreach (var reportIds in timelinePublishKeyByReportId.Keys.Batch(100))
                    {
                        using (Profiler.Task("GetQueryTimesSql"))
                        {
                            var sql = _activityDatabaseProvider.GetQueryTimesSql(reportIds, selectAndGroupByColumns.Item1, selectAndGroupByColumns.Item2, hourQueryByTableWithParameters.Item1, commonIds, hoursOfDay,
                                daysOfWeek, shiftDayStart);

                            connection.EnumerateValues(sql, hourQueryByTableWithParameters.Item2)
                                .Each(r => result.Add(createQueryTimeRow(r)));
                        }
                    }

                    return result.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds one prefix parameter per key start, named KeyStart0, KeyStart1 and so on, with
        /// the value ToUpperKey(keyStart) + "%", plus the group type. The rows are then filtered
        /// again in memory with a case-insensitive StartsWith against the original key starts. When
        /// keyStarts is empty, Any is always false, so the result is empty whatever the database
        /// returns.
        /// </summary>
        private ActivityReportCommonGroupList[] GetCommonGroupLists(IDatabaseQueryable queryable, ReportGroupType reportGroupType, string[] keyStarts)
        {
            var keyStartParameters = keyStarts
                .Select((ks, i) => DbQueryParameter.Create($"KeyStart{i}", ks.ToUpperKey() + "%"))
                .ToArray();

            return queryable.EnumerateValues(
                    _activityDatabaseProvider.GetCommonGroupListSql(keyStartParameters.Select(p => p.Name)),
                    keyStartParameters.AppendItem(DbQueryParameter.Create("ReportGroupType", (byte)reportGroupType)
                    ).ToArray())
                .Select(ActivityReportCommonGroupList.Create)
                .Where(g => keyStarts.Any(keyStart => g.Key.StartsWith(keyStart, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
        }

        /// <summary>
        /// Returns the extra select expression as Item1 and the group-by column as Item2. Null and
        /// TimelinePublishKey add no expression and group by ReportId. HourOfDay and Date both
        /// alias their expression as "Date" and group by it. Any other subtype throws.
        /// </summary>
        private Tuple<string, string> GetSelectAndGroupByColumns(QueryTimeColumn returnColumn)
        {
            if (returnColumn == null || returnColumn is QueryTimeColumn.TimelinePublishKey)
                return new Tuple<string, string>(null, "ReportId");

            var hourOfDay = returnColumn as QueryTimeColumn.HourOfDay;
            if (hourOfDay != null)
                return Tuple.Create<string, string>(_activityDatabaseProvider.GetHourOfDayColumnSql(hourOfDay.ShiftDayStart) + " Date", "Date");

            var date = returnColumn as QueryTimeColumn.Date;
            if (date != null)
                return Tuple.Create<string, string>(_activityDatabaseProvider.GetDateSql("Hour", date.DateType, date.FirstDayOfWeek, date.ShiftDayStart) + " Date", "Date");

            throw new ArgumentOutOfRangeException(nameof(returnColumn), returnColumn.GetType(), "Unknown QueryTimeColumn type");
        }

        /// <summary>
        /// The column layout must match GetSelectAndGroupByColumns. Columns 0 and 1 are passed to
        /// the constructor in swapped order, and column 2 is the grouped value. A null returnColumn
        /// groups by ReportId like TimelinePublishKey, but it ignores column 2.
        /// </summary>
        private Func<object[], QueryTimeRow> GetCreateQueryTimeRowFunc(QueryTimeColumn returnColumn, Func<int, string> getTimelinePublishKeyByReportId)
        {
            if (returnColumn == null)
                return row => new QueryTimeRow(row[1].AsInt32(), row[0].AsInt32());

            if (returnColumn is QueryTimeColumn.TimelinePublishKey)
                return row => new QueryTimeRow(row[1].AsInt32(), row[0].AsInt32(), getTimelinePublishKeyByReportId(row[2].AsInt32()));

            if (returnColumn is QueryTimeColumn.HourOfDay)
                return row => new QueryTimeRow(row[1].AsInt32(), row[0].AsInt32(), null, row[2].AsInt32());

            if (returnColumn is QueryTimeColumn.Date)
                return row => new QueryTimeRow(row[1].AsInt32(), row[0].AsInt32(), null, null, row[2].AsDateTime());

            throw new ArgumentOutOfRangeException(nameof(returnColumn), returnColumn.GetType(), "Unknown QueryTimeColumn type");
        }

        /// <summary>
        /// Entry i of the dictionary and range j within it produce from{i}_{j} and to{i}_{j}. For
        /// example, a first table with two ranges gives from0_0, to0_0, from0_1 and to0_1, and a
        /// second table starts at from1_0. A missing bound stays null in its tuple, so the SQL
        /// builder can leave it out, and it is dropped from the flat array. Both outputs come from
        /// one enumeration of the dictionary, so the names always agree.
        /// </summary>
        private Tuple<Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]>, DbQueryParameter[]> GetHourQueryByTableWithParameters(
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable)
        {
            var hourQueryByTableWithParameters = hourQueryByTable
                .Select((k, i) => new
                {
                    key = k.Key,
                    parameters = k.Value.Select((v, j) => Tuple.Create(
                        v.From == null ? null : DbQueryParameter.Create($"from{i}_{j}", v.From.Value.StartDateTime),
                        v.To == null ? null : DbQueryParameter.Create($"to{i}_{j}", v.To.Value.StartDateTime)))
                })
                .ToDictionary(x => x.key, x => x.parameters.ToArray());

            var hourQueryParameters = hourQueryByTableWithParameters
                .SelectMany(x => x.Value.SelectMany(v => new[] { v.Item1, v.Item2 }))
                .Where(p => p != null)
                .ToArray();

            return Tuple.Create(hourQueryByTableWithParameters, hourQueryParameters);
        }

        /// <summary>
        /// Adds up the scalar seconds from batches of 50 report ids, counts a null scalar as 0, and
        /// converts to hours once at the end. For example, 3600 and 1800 seconds give 5400 / 3600.0
        /// = 1.5.
        /// </summary>
        public async Task<double> GetGroupTotalHoursAsync(string[] timelinePublishKeys, ReportGroupType reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay,
            int shiftDayStart, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetGroupTotalHours"))
            {
                long totalSeconds = 0;

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var reportIds = await GetReportIdsAsync(connection, timelinePublishKeys, cancellationToken).ConfigureAwait(false);

                    foreach (var batch in reportIds.Batch(50))
                    {
                        // This call is rebuilt for each batch and yields the same names and values
                        // each time.
                        var hourQueryByTableWithParameters = GetHourQueryByTableWithParameters(hourQueryByTable);

                        using (Profiler.Task("GetTotalHoursSql"))
                        {
                            totalSeconds += (await connection.ExecuteScalarAsync(
                                    _activityDatabaseProvider.GetTotalHoursSql(batch, (byte)reportGroupType, hourQueryByTableWithParameters.Item1, daysOfWeek, hoursOfDay, shiftDayStart),
                                    hourQueryByTableWithParameters.Item2, cancellationToken))
                                .AsNullableInt64() ?? 0;
                        }
                    }
                }

                return totalSeconds / 3600.0;
            }
        }

        /// <summary>
        /// Each batch returns (commonId, seconds) rows, which are summed per commonId across all
        /// batches before the top N is taken.
        /// </summary>
        public async Task<Dictionary<int, double>> GetTopGroupsTotalHoursByKeyAsync(string[] timelinePublishKeys, ReportGroupType reportGroupType, int? maxResultCount,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetTopGroupsTotalHoursByKey"))
            {
                var totalSecondsByReportIds = new List<KeyValuePair<int, long>>();

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var reportIds = await GetReportIdsAsync(connection, timelinePublishKeys, cancellationToken).ConfigureAwait(false);

                    foreach (var batch in reportIds.Batch(50))
                    {
                        var hourQueryByTableWithParameters = GetHourQueryByTableWithParameters(hourQueryByTable);

                        using (Profiler.Task("GetTopGroupsSql"))
                        {
                            // Each batch may return the same commonId again, so every batch
                            // returns all its groups and the top N is taken after the merge below.
                            connection.EnumerateValues(
                                    _activityDatabaseProvider.GetTopGroupsSql(batch, (byte)reportGroupType, null, hourQueryByTableWithParameters.Item1, daysOfWeek, hoursOfDay, shiftDayStart),
                                    hourQueryByTableWithParameters.Item2)
                                .Each(row => totalSecondsByReportIds.Add(new KeyValuePair<int, long>(row[0].AsInt32(), row[1].AsInt64())));
                        }
                    }
                }

                // A commonId returning 3600 seconds in one batch and 1800 in another sums to 1.0 +
                // 0.5 = 1.5 hours, and the groups are sorted by that total in descending order.
                var group = totalSecondsByReportIds
                    .GroupBy(p => p.Key, p => p.Value / 3600.0)
                    .Select(g => new
                    {
                        commonId = g.Key,
                        TotalHours = g.Sum()
                    })
                    .ToArray()
                    .OrderByDescending(g => g.TotalHours)
                    .ToArray();

                // Top-N is applied after merging the sums of all batches.
                if (maxResultCount != null)
                {
                    // A null maxResultCount keeps every group. Take with a value of zero or less
                    // yields none.
                    group = group
                        .OrderByDescending(g => g.TotalHours)
                        .Take(maxResultCount.Value)
                        .ToArray();
                }

                // GroupBy has already made each commonId unique, so ToDictionary cannot throw on a
                // duplicate. The descending order only decides which groups survive Take, because
                // Dictionary does not promise to keep insertion order.
                return group.ToDictionary(g => g.commonId, g => g.TotalHours);
            }
        }

        /// <summary>
        /// Passes the common group id cache getter and updater, together with the common group SQL
        /// builder, to the shared id lookup.
        /// </summary>
        public async Task<Dictionary<ActivityReportCommonKey, int>> GetCommonGroupIdsAsync(IEnumerable<ActivityReportCommonKey> commonKeys, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetCommonGroupIds"))
            {
                return await GetCommonGroupIdsOrCommonGroupListIdsAsync(commonKeys,
                        _activityReportCache.GetCommonGroupIdByKey,
                        _activityReportCache.UpdateCommonGroupId,
                        _activityDatabaseProvider.GetGroupReportCommonGroupSql,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same shared lookup as GetCommonGroupIdsAsync, but it reads and writes the group list id
        /// cache entries and uses the group list SQL builder.
        /// </summary>
        public async Task<Dictionary<ActivityReportCommonKey, int>> GetCommonGroupListIdsAsync(IEnumerable<ActivityReportCommonKey> commonKeys, CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetCommonGroupListIdsAsync"))
            {
                return await GetCommonGroupIdsOrCommonGroupListIdsAsync(commonKeys,
                        _activityReportCache.GetCommonGroupListIdByKey,
                        _activityReportCache.UpdateCommonGroupListId,
                        _activityDatabaseProvider.GetGroupReportCommonGroupListSql,
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
