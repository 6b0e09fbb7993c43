/*
 * Reads and writes activity data for a report through SQL text built by _activityDatabaseProvider,
 * run on connections and transactions from _database. The three public readers resolve timeline
 * publish keys to report ids, split those ids into batches of 50 and total seconds per key, per
 * hour or per day. The private helpers resolve common ids through a caller-supplied cache and
 * apply a report's activity changes inside the caller's transaction. They also delete garbage rows
 * in repeated small transactions and map result rows, whose column layout matches the insert row
 * order, back into activity objects.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Profiling;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    public partial class SqlActivityReportDatabase : IActivityReportDatabase
    {
        /// <summary>
        /// Returns total seconds per timeline publish key. Report ids come back from SQL and are
        /// mapped back to publish keys through the lookup built first. Result.Add throws if two
        /// returned rows map to the same publish key.
        /// </summary>
        public async Task<Dictionary<string, int>> GetTotalSecondsByTimelinePublishKeysAsync(
            string[] timelinePublishKeys,
            int[] commonGroupIds,
            ReportGroupType reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
            DayOfWeek[] daysOfWeek,
            int[] hoursOfDay,
            int shiftDayStart,
            CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetTotalSecondsByTimelinePublishKeys"))
            {
                var result = new Dictionary<string, int>();
                // An empty key array or an empty commonGroupIds array returns an empty result
                // without opening a connection. A null commonGroupIds does not stop here, because
                // null?.Any() == false is false, so null is passed on to the SQL builder.
                if (timelinePublishKeys.Any() == false || commonGroupIds?.Any() == false)
                    return result;

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Builds a report id to publish key map. Only the report ids found here are
                    // queried, so publish keys with no report simply do not appear in the result.
                    var timelinePublishKeyByReportId = await GetTimelinePublishKeysByReportIdsAsync(
                        connection,
                        timelinePublishKeys,
                        cancellationToken)
                        .ConfigureAwait(false);

                    // Item1 is used to build the SQL text and Item2 holds the matching parameters.
                    // The same parameter set is passed with every batch, so it must not depend on
                    // which report ids are in the batch.
                    var hourQueries = GetHourQueryByTableWithParameters(hourQueryByTable);

                    // Report ids go into the SQL in batches of 50, so 120 ids run three queries of
                    // 50, 50 and 20, all on the one open connection.
                    foreach (var batch in timelinePublishKeyByReportId.Keys.Batch(50))
                    {
                        var sql = _activityDatabaseProvider.GetTotalSecondsByReportIdsSql(
                            batch,
                            commonGroupIds,
                            (byte)reportGroupType,
                            hourQueries.Item1,
                            daysOfWeek,
                            hoursOfDay,
                            shiftDayStart);

                        // Each row is read as column 0 report id and column 1 seconds.
                        connection
                            .EnumerateValues(sql, hourQueries.Item2)
                            .Each(r => result.Add(timelinePublishKeyByReportId[r[0].AsInt32()], r[1].AsInt32()));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns seconds per publish key per hour, one entry per returned row, so a key can
        /// appear many times. Unlike the totals method, this one has no early return for empty
        /// inputs.
        /// </summary>
        public async Task<TimelineHourDbView[]> GetTotalSecondsByTimelineHourAsync(
            string[] timelinePublishKeys,
            int[] commonGroupIds,
            ReportGroupType reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
            CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetTotalSecondsByTimelineHour"))
            {
                var result = new List<TimelineHourDbView>();
                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var timelinePublishKeyByReportId = await GetTimelinePublishKeysByReportIdsAsync(
                        connection,
                        timelinePublishKeys,
                        cancellationToken)
                        .ConfigureAwait(false);

                    var hourQueries = GetHourQueryByTableWithParameters(hourQueryByTable);

                    foreach (var batch in timelinePublishKeyByReportId.Keys.Batch(50))
                    {
                        // Rows are read as column 0 report id, column 1 hour timestamp wrapped in
                        // Hour, and column 2 seconds.
                        connection
                            .EnumerateValues(_activityDatabaseProvider.GetTotalSecondsByReportHourSql(
                                batch,
                                commonGroupIds,
                                (byte)reportGroupType,
                                hourQueries.Item1),
                                hourQueries.Item2)
                            .Each(r => result.Add(new TimelineHourDbView(
                                timelinePublishKeyByReportId[r[0].AsInt32()],
                                new Hour(r[1].AsDateTime()),
                                r[2].AsInt32()
                            )));
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Returns seconds per day or other period chosen by dateType. It uses the plain report id
        /// list rather than the publish-key map, so the first value of each view is the raw integer
        /// from column 0 and is never translated to a publish key.
        /// </summary>
        public async Task<TimelineDayDbView[]> GetTotalSecondsByGroupDayAsync(
            string[] timelinePublishKeys,
            int[] commonGroupIds,
            ReportGroupType reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
            GroupByTime dateType,
            DayOfWeek firstDayOfWeek,
            int[] hoursOfDay,
            int shiftDayStart,
            CancellationToken cancellationToken)
        {
            using (Profiler.Task("SqlActivityReportDatabase.GetTotalSecondsByGroupDay"))
            {
                var result = new List<TimelineDayDbView>();
                // Only an empty commonGroupIds array returns early. A null array or an empty key
                // array still runs the lookup.
                if (commonGroupIds?.Any() == false)
                    return result.ToArray();

                using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var reportIds = await GetReportIdsAsync(
                        connection,
                        timelinePublishKeys,
                        cancellationToken)
                        .ConfigureAwait(false);

                    var hourQueries = GetHourQueryByTableWithParameters(hourQueryByTable);

                    foreach (var batch in reportIds.Batch(50))
                    {
                        // firstDayOfWeek, hoursOfDay and shiftDayStart are handed to the SQL
                        // builder unchanged, and this method applies no day or hour filtering
                        // itself.
                        var sql = _activityDatabaseProvider.GetTotalSecondsByReportDaySql(
                            batch,
                            commonGroupIds,
                            (byte)reportGroupType,
                            hourQueries.Item1,
                            dateType,
                            firstDayOfWeek,
                            hoursOfDay,
                            shiftDayStart);

                        connection
                            .EnumerateValues(sql, hourQueries.Item2)
                            .Each(r => result.Add(new TimelineDayDbView(
                                r[0].AsInt32(),
                                new Date(r[1].AsDateTime()),
                                r[2].AsInt32()
                            )));
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Resolves common ids for keys, first from the cache and then with one SQL query for the
        /// rest. Keys the query does not return are left out of the result, so callers must handle
        /// missing entries.
        /// </summary>
        private async Task<Dictionary<ActivityReportCommonKey, int>> GetCommonGroupIdsOrCommonGroupListIdsAsync(
            IEnumerable<ActivityReportCommonKey> commonKeys,
            Func<ActivityReportCommonKey, int?> getFromCache,
            Action<ActivityReportCommonKey, int> updateCache,
            Func<Dictionary<byte, HashSet<string>>, string> getGroupReportSql,
            CancellationToken cancellationToken)
        {
            var commonIds = new Dictionary<ActivityReportCommonKey, int>();
            var notCachedKeyHashesByGroupType = new Dictionary<byte, HashSet<string>>();
            // Distinct relies on the equality of ActivityReportCommonKey, so repeated keys are
            // looked up and added only once and commonIds.Add cannot throw in this loop.
            foreach (var key in commonKeys.Distinct())
            {
                int? commonId = getFromCache(key);
                if (commonId != null)
                {
                    commonIds.Add(key, commonId.Value);
                }
                else
                {
                    // Uncached hashes are grouped by report group type. For example, with key
                    // (1,"a") cached and keys (1,"b") and (2,"c") not cached, this builds
                    // {1:{"b"}, 2:{"c"}}.
                    if (notCachedKeyHashesByGroupType.TryGetValue(key.ReportGroupType, out var hashes) == false)
                    {
                        hashes = new HashSet<string>();
                        notCachedKeyHashesByGroupType.Add(key.ReportGroupType, hashes);
                    }
                    hashes.Add(key.KeyHash);
                }
            }

            // If every key was cached, no connection is opened.
            if (notCachedKeyHashesByGroupType.Count == 0)
                return commonIds;

            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                // One SQL statement covers all group types at once. No parameters are passed, so
                // the hash values must already be embedded in the text built by getGroupReportSql.
                var rows = connection.EnumerateValues(getGroupReportSql(notCachedKeyHashesByGroupType));
                foreach (var row in rows)
                {
                    // Rows are read as column 0 common id, column 1 group type byte and column 2
                    // key hash.
                    var key = new ActivityReportCommonKey(row[1].AsByte(), row[2] as string);
                    // If the query returns a key more than once, the first row wins and the cache
                    // is updated only for that first row.
                    if (commonIds.ContainsKey(key) == false)
                    {
                        int commonId = row[0].AsInt32();
                        commonIds.Add(key, commonId);
                        updateCache(key, commonId);
                    }
                }
            }

            return commonIds;
        }

        /// <summary>
        /// Applies one report's activity changes to the caller's transaction in a fixed order:
        /// deletes, updates, inserts, renames by group list, then common group id and common group
        /// list id corrections. Nothing is committed here, so any exception thrown leaves the
        /// commit or rollback to the caller.
        /// </summary>
        private async Task UpdateActivitiesAsync(
            IDatabaseTransaction transaction,
            int reportId,
            ActivityReportUpdate update,
            CancellationToken cancellationToken)
        {
            using (Profiler.Task("UpdateActivitiesAsync"))
            {
                // Cancellation is checked before each step and each row, never in the middle of a
                // batch insert.
                cancellationToken.ThrowIfCancellationRequested();
                if (update.DeleteActivityIds.Any())
                {
                    using (Profiler.Task("Delete"))
                    {
                        foreach (int activityId in update.DeleteActivityIds)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The statement itself runs with CancellationToken.None, so a delete
                            // that has started is not cancelled. Cancellation takes effect only
                            // between deletes.
                            int n = await transaction.ExecuteNonQueryAsync(
                                _activityDatabaseProvider.DeleteActivitySql(),
                                new[]
                                {
                                    DbQueryParameter.Create("ReportId", reportId),
                                    DbQueryParameter.Create("ActivityId", activityId),
                                },
                                CancellationToken.None)
                                .ConfigureAwait(false);

                            // Exactly one row must be deleted. A count of 0, for example an
                            // activity already removed, throws DBConcurrencyException.
                            if (n != 1)
                                throw new DBConcurrencyException();
                        }
                    }
                }

                if (update.UpdateActivities.Any())
                {
                    using (Profiler.Task("Update"))
                    {
                        foreach (var updateActivity in update.UpdateActivities)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var n = await transaction.ExecuteNonQueryAsync(
                                _activityDatabaseProvider.UpdateActivitySql(),
                                CreateActivityQueryParameters(reportId, updateActivity),
                                cancellationToken)
                                .ConfigureAwait(false);

                            // As with deletes, an update that matches no row or several rows
                            // throws DBConcurrencyException.
                            if (n != 1)
                                throw new DBConcurrencyException();
                        }
                    }
                }

                if (update.CreateActivities.Any())
                {
                    using (Profiler.Task("Create"))
                    {
                        // Value order must match the column order of ActivityTable, and
                        // CreateActivity reads the same order back. The UTC value is local time
                        // minus the offset, so 10:00 at +02:00 is stored as 08:00.
                        var createActivities = update.CreateActivities.Select(a => DbRow.Create(new object[]
                        {
                            reportId,
                            a.ActivityId,
                            a.Name,
                            a.GroupId,
                            a.CommonGroupId,
                            a.GroupListId,
                            a.CommonGroupListId,
                            a.IsActive,
                            a.IsBillable,
                            a.StartTime.DateTime,
                            a.StartTime.DateTime.Subtract(a.StartTime.Offset),
                            a.EndTime.DateTime,
                            a.EndTime.DateTime.Subtract(a.EndTime.Offset),
                            a.Notes,
                            a.RelatedActivityId,
                            a.SourceId,
                            a.CurrentChangeId.Sequence,
                            a.CurrentChangeId.RandomValue,
                            JsonConvert.SerializeObject(a.Other, JsonSettings.Default)
                        }))
                        .ToArray();

                        // All new activities are inserted in one call, with no per-row count
                        // check.
                        await transaction.InsertRowsAsync(
                            _activityDatabaseProvider.ActivityTable,
                            createActivities,
                            cancellationToken)
                            .ConfigureAwait(false);
                    }
                }

                // Runs only when the flag is set and group lists changed. It copies each group
                // list's name and billable flag onto the activities that reference it, and the
                // affected row count is not checked, so zero matches is fine.
                if (update.UpdateActivityNamesWithGroupListNames && update.ReportUpdate.UpdateGroupLists.Any())
                {
                    using (Profiler.Task("UpdateActivityNamesWithGroupListNames"))
                    {
                        foreach (var gl in update.ReportUpdate.UpdateGroupLists)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await transaction.ExecuteNonQueryAsync(
                                _activityDatabaseProvider.UpdateActivityNamesSql(),
                                new[]
                                {
                                    DbQueryParameter.Create("ReportId", reportId),
                                    DbQueryParameter.Create("Name", gl.Name),
                                    DbQueryParameter.Create("GroupListId", gl.GroupListId),
                                    DbQueryParameter.Create("IsBillable", gl.IsBillable),
                                },
                                cancellationToken)
                                .ConfigureAwait(false);
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
                // A group counts as changed when its current key differs from its old key. A group
                // id missing from OldGroupKeys is compared with the default value, so it is
                // treated as changed unless its new key equals that default.
                var groupsWithChangedCommonId = update.ReportUpdate.UpdateGroups
                    .Where(g => !Equals(
                        new ActivityReportCommonKey(g),
                        update.OldGroupKeys.GetValueOrDefault(g.GroupId))).ToArray();

                if (groupsWithChangedCommonId.Any())
                {
                    using (Profiler.Task("UpdateActivityCommonGroupIds"))
                    {
                        foreach (var g in groupsWithChangedCommonId)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // Sets CommonGroupId to the group's new CommonId on every activity of
                            // that group in this report.
                            await transaction.ExecuteNonQueryAsync(
                                _activityDatabaseProvider.UpdateActivityCommonGroupIdsSql(),
                                new[]
                                {
                                    DbQueryParameter.Create("ReportId", reportId),
                                    DbQueryParameter.Create("GroupId", g.GroupId),
                                    DbQueryParameter.Create("CommonGroupId", g.CommonId),
                                },
                                cancellationToken)
                                .ConfigureAwait(false);
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Works the same way as the group check, using OldGroupListKeys and group list
                // ids.
                var groupListsWithChangedCommonId = update.ReportUpdate.UpdateGroupLists
                    .Where(gl => !Equals(
                        new ActivityReportCommonKey(gl),
                        update.OldGroupListKeys.GetValueOrDefault(gl.GroupListId))).ToArray();

                if (groupListsWithChangedCommonId.Any())
                {
                    using (Profiler.Task("UpdateActivityCommonGroupListIds"))
                    {
                        foreach (var gl in groupListsWithChangedCommonId)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await transaction.ExecuteNonQueryAsync(
                                _activityDatabaseProvider.UpdateActivityCommonGroupListIdsSql(),
                                new[]
                                {
                                    DbQueryParameter.Create("ReportId", reportId),
                                    DbQueryParameter.Create("GroupListId", gl.GroupListId),
                                    DbQueryParameter.Create("CommonGroupListId", gl.CommonId),
                                },
                                cancellationToken)
                                .ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the named parameters for UpdateActivitySql from one activity. The names must
        /// match those in that SQL text, and the time and JSON values are derived exactly as in the
        /// insert row.
        /// </summary>
        private DbQueryParameter[] CreateActivityQueryParameters(int reportId, ActivityReportActivity activity)
        {
            return new[]
            {
                DbQueryParameter.Create("ReportId", reportId),
                DbQueryParameter.Create("ActivityId", activity.ActivityId),
                DbQueryParameter.Create("Name", activity.Name),
                DbQueryParameter.Create("GroupId", activity.GroupId),
                DbQueryParameter.Create("CommonGroupId", activity.CommonGroupId),
                DbQueryParameter.Create("GroupListId", activity.GroupListId),
                DbQueryParameter.Create("CommonGroupListId", activity.CommonGroupListId),
                DbQueryParameter.Create("IsActive", activity.IsActive),
                DbQueryParameter.Create("IsBillable", activity.IsBillable),
                DbQueryParameter.Create("StartLocalTime", activity.StartTime.DateTime),
                DbQueryParameter.Create("StartUtcTime", activity.StartTime.DateTime.Subtract(activity.StartTime.Offset)),
                DbQueryParameter.Create("EndLocalTime", activity.EndTime.DateTime),
                DbQueryParameter.Create("EndUtcTime", activity.EndTime.DateTime.Subtract(activity.EndTime.Offset)),
                DbQueryParameter.Create("Notes", activity.Notes),
                DbQueryParameter.Create("RelatedActivityId", activity.RelatedActivityId),
                DbQueryParameter.Create("SourceId", activity.SourceId),
                DbQueryParameter.Create("CurrentChangeSequence", activity.CurrentChangeId.Sequence),
                DbQueryParameter.Create("CurrentChangeRandomValue", activity.CurrentChangeId.RandomValue),
                DbQueryParameter.Create("Other", JsonConvert.SerializeObject(activity.Other, JsonSettings.Default))
            };
        }

        /// <summary>
        /// Runs collectGarbageSql repeatedly, each run in its own committed transaction, until a
        /// run deletes no rows. Deletions from earlier runs therefore stay committed even if a
        /// later run is cancelled or fails.
        /// </summary>
        private async Task CollectGarbageAsync(
           int reportId,
           string collectGarbageSql,
           CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int deletedRows = await transaction.ExecuteNonQueryAsync(
                        collectGarbageSql,
                        new[] { DbQueryParameter.Create("ReportId", reportId) },
                        cancellationToken)
                        .ConfigureAwait(false);

                    // The commit happens before the zero check, so the final empty run is also
                    // committed.
                    transaction.Commit();

                    if (deletedRows == 0)
                        break;
                }
            }
            // If the loop ended because of cancellation rather than a zero-row run, this throws
            // instead of returning as if the work were done.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Pairs an activity mapped by CreateActivity with the publish key the caller already
        /// resolved. The row's column 0 is not used for the key.
        /// </summary>
        private ActivityReportActivityWithTimelinePublishKey CreateActivityWithTimelinePublishKey(
            string publishKey,
            object[] row)
        {
            return new ActivityReportActivityWithTimelinePublishKey
            {
                ActivityReportActivity = CreateActivity(row),
                TimelinePublishKey = publishKey,
            };
        }

        /// <summary>
        /// Column 0 is skipped because it holds the report id, in the same slot the insert row
        /// uses. Each time pair is read from local and UTC columns, 9 with 10 and 11 with 12,
        /// reversing the split done on write. A database null in column 18 gives a null Other, and
        /// anything else is parsed as JSON into an ExpandoObject.
        /// </summary>
        private ActivityReportActivity CreateActivity(object[] row)
        {
            return new ActivityReportActivity
            {
                ActivityId = row[1].AsInt32(),
                Name = row[2].AsString(),
                GroupId = row[3].AsNullableInt32(),
                CommonGroupId = row[4].AsNullableInt32(),
                GroupListId = row[5].AsNullableInt32(),
                CommonGroupListId = row[6].AsNullableInt32(),
                IsActive = row[7].AsNullableBoolean(),
                IsBillable = row[8].AsNullableBoolean(),
                StartTime = SharedDateTimeHelper.CreateDateTimeOffset(row[9].AsDateTime(), row[10].AsDateTime()),
                EndTime = SharedDateTimeHelper.CreateDateTimeOffset(row[11].AsDateTime(), row[12].AsDateTime()),
                Notes = row[13].AsString(),
                RelatedActivityId = row[14].AsNullableInt32(),
                SourceId = row[15].AsString(),
                CurrentChangeId = new RandomSequence(
                    row[16].AsInt32(),
                    row[17].AsInt32()),
                Other = row[18].IsNull()
                    ? null
                    : JsonConvert.DeserializeObject<ExpandoObject>(row[18].AsString()),
            };
        }

        /// <summary>
        /// Maps a row with two nullable ints in columns 1 and 2, a flag in column 3 and two local
        /// and UTC time pairs in columns 4 to 7. A null flag is read as true.
        /// </summary>
        private ActivityReportActivityTime CreateActivityTime(object[] row)
        {
            return new ActivityReportActivityTime(
                 row[1].AsNullableInt32(),
                 row[2].AsNullableInt32(),
                 row[3].AsNullableBoolean() ?? true,
                 SharedDateTimeHelper.CreateDateTimeOffset(row[4].AsDateTime(), row[5].AsDateTime()),
                 SharedDateTimeHelper.CreateDateTimeOffset(row[6].AsDateTime(), row[7].AsDateTime())
            );
        }

        /// <summary>
        /// Unlike the other mappers, the two times in columns 4 and 5 are passed as plain DateTime
        /// values and are not combined into DateTimeOffset pairs. Column 3 stays nullable here.
        /// </summary>
        private ActiveTimeActivity CreateActiveTimeActivity(object[] row)
        {
            return new ActiveTimeActivity(
                 row[1].AsString(),
                 row[2].AsNullableInt32(),
                 row[3].AsNullableBoolean(),
                 row[4].AsDateTime(),
                 row[5].AsDateTime()
            );
        }
    }
}
