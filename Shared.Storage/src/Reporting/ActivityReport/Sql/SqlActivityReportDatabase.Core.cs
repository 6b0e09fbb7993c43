using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Profiling;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.Reporting.CategoryReporting;
using Shared.Storage.Reporting.CategoryReporting.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.EnvironmentReporting.Sql;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Reporting.TeamReporting.Sql;
using Shared.Storage.Reporting.UserReporting;
using Shared.Storage.Reporting.UserReporting.Sql;
using Shared.Storage.Sequences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	/// <summary>
	/// The activity report of every timeline in one database: the report rows (through
	/// SqlReportingDatabase), the entity rows, the common groups shared by all timelines, the
	/// activities and the hours they cover.
	/// </summary>
	public partial class SqlActivityReportDatabase : IActivityReportDatabase
	{
		private readonly ISqlDatabase _database;
		private readonly ISqlActivityReportDatabaseProvider _activityDatabaseProvider;
		private readonly ISqlEntityReportDatabaseProvider _entityDatabaseProvider;
		private readonly ISequence _sequence;
		private readonly SqlReportingDatabase _reportingDatabase;
		private readonly SqlActivityReportCache _activityReportCache;
		private readonly CommonReportingQueries _commonReportingQueries;
		private readonly SqlEntityReportDatabase _entityReportDatabase;

		public SqlActivityReportDatabase(
			ISqlDatabaseProvider databaseProvider,
			ISqlActivityReportDatabaseProvider activityDatabaseProvider,
			ISqlEntityReportDatabaseProvider entityDatabaseProvider,
			SqlEnvironmentReportDatabaseProvider environmentReportDatabaseProvider,
			ISqlUserReportDatabaseProvider userReportDatabaseProvider,
			SqlTeamReportDatabaseProvider teamReportDatabaseProvider,
			ISqlCategoryReportDatabaseProvider categoryReportDatabaseProvider,
			ISequence sequence,
			SqlReportingDatabase reportingDatabase,
			SqlDocumentDatabase documentDatabase,
			SqlEntityReportCache entityReportCache,
			SqlActivityReportCache activityReportCache,
			CommonReportingQueries commonReportingQueries)
		{
			// Every table and sub-database uses this one database, so UpdateReportAsync can write
			// them all in one transaction.
			_database = databaseProvider.GetDatabase(activityDatabaseProvider.ConnectionInfo);
			_activityDatabaseProvider = activityDatabaseProvider;
			_entityDatabaseProvider = entityDatabaseProvider;
			_sequence = sequence;
			_reportingDatabase = reportingDatabase;
			_activityReportCache = activityReportCache;
			_commonReportingQueries = commonReportingQueries;

			_entityReportDatabase = new SqlEntityReportDatabase(ReportName, _database, reportingDatabase, entityDatabaseProvider, entityReportCache);
			UserReportDatabase = new SqlUserReportDatabase(ReportName, _database, userReportDatabaseProvider, documentDatabase);
			CategoryReportDatabase = new SqlCategoryReportDatabase(ReportName, _database, categoryReportDatabaseProvider, documentDatabase);
		}

		public IEntityReportDatabase EntityReportDatabase => _entityReportDatabase;

		public IUserReportDatabase UserReportDatabase { get; }

		public ICategoryReportDatabase CategoryReportDatabase { get; }

		public Task<Report> GetReportAsync(string timelinePublishKey, CancellationToken cancellationToken)
		{
			return _entityReportDatabase.GetReportAsync(timelinePublishKey, cancellationToken);
		}

		public Task DeleteReportAsync(string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken)
		{
			return _entityReportDatabase.DeleteReportAsync(timelinePublishKey, timestamp, cancellationToken);
		}

		/// <summary>
		/// Saves the report, the common groups, the entity rows, the activities and their hours in
		/// one transaction. A report changed by someone else since update.ReportUpdate.Timestamp
		/// fails with DBConcurrencyException and nothing is saved.
		/// </summary>
		public async Task<Report> UpdateReportAsync(ActivityReportUpdate update, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlActivityReportDatabase.UpdateReport"))
			{
				var reportUpdate = update.ReportUpdate;
				using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
				{
					// This runs first, so a stale timestamp fails here before any other row is
					// written. The ReportId it returns keys every later write.
					var report = await _reportingDatabase.UpdateReportAsync(transaction, reportUpdate.SubscriptionPosition, DateTime.UtcNow, reportUpdate.SubscriptionKey,
						ReportName, reportUpdate.TimelinePublishKey, reportUpdate.TimelineKey, reportUpdate.Timestamp, cancellationToken).ConfigureAwait(false);

					// Common groups and lists get their ids before SetCommonIds runs. SetCommonIds
					// must run before the entity and activity rows are written, because those rows
					// store the common ids.
					var commonGroups = await SaveCommonGroupsAsync(transaction, reportUpdate, cancellationToken).ConfigureAwait(false);
					var commonGroupLists = await SaveCommonGroupListsAsync(transaction, reportUpdate, cancellationToken).ConfigureAwait(false);
					SetCommonIds(update, commonGroups, commonGroupLists);

					await SaveEntitiesAsync(transaction, report.ReportId, reportUpdate, cancellationToken).ConfigureAwait(false);
					await UpdateActivitiesAsync(transaction, report.ReportId, update, cancellationToken).ConfigureAwait(false);
					await UpdateActivityHoursAsync(transaction, report.ReportId, update, cancellationToken).ConfigureAwait(false);

					// The cache learns the new common ids only after commit, so a rolled back
					// update leaves no unsaved ids in the cache.
					transaction.ExecuteAfterCommit(() =>
					{
						commonGroups.Each(g =>
						{
							_activityReportCache.UpdateCommonGroup(g);
							_activityReportCache.UpdateCommonGroupId(g.CommonKey, g.CommonId);
						});
						commonGroupLists.Each(gl => _activityReportCache.UpdateCommonGroupListId(gl.CommonKey, gl.CommonId));
					});
					// Nothing is committed if any step above throws.
					transaction.Commit();

					return report.Report;
				}
			}
		}

		/// <summary>
		/// Removes the rows of the reports marked for deletion, then the reports themselves.
		/// </summary>
		public async Task CollectGarbageAsync(CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlActivityReportDatabase.CollectGarbage"))
			{
				SqlReport[] reports;
				// This connection only lists the reports and is closed before any deletion.
				using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
				{
					reports = await _reportingDatabase.GetReportsMarkedForDeletionAsync(connection, ReportName, cancellationToken).ConfigureAwait(false);
				}

				foreach (var report in reports)
				{
					// Child rows go first and the report row last, so a run that fails midway
					// leaves the report, still marked, for a later run. Hour rows go before the
					// activities.
					await _entityReportDatabase.CollectGarbageAsync(report.ReportId, cancellationToken).ConfigureAwait(false);
					await CollectGarbageAsync(report.ReportId, _activityDatabaseProvider.CollectActivityByHourGarbageSql(), cancellationToken).ConfigureAwait(false);
					await CollectGarbageAsync(report.ReportId, _activityDatabaseProvider.CollectActivityGarbageSql(), cancellationToken).ConfigureAwait(false);

					// Each report is removed in its own transaction, so one failure doesn't undo
					// the reports already removed.
					using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
					{
						await _reportingDatabase.DeleteReportAsync(transaction, ReportName, report.Report.TimelinePublishKey, report.Report.Timestamp, cancellationToken).ConfigureAwait(false);
						transaction.Commit();
					}
				}
			}
		}

		public async Task<ActivityReportActivity[]> GetActivitiesAsync(string timelinePublishKey, int[] activityIds, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlActivityReportDatabase.GetActivities"))
			using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
			{
				var reportId = await GetReportIdAsync(connection, timelinePublishKey, cancellationToken).ConfigureAwait(false);
				// An unknown timeline gives an empty array, not an error.
				if (reportId == null)
					return new ActivityReportActivity[0];

				var activities = new List<ActivityReportActivity>();
				// Ids are deduplicated and sent at most 100 per statement, named ActivityId0
				// upward in each batch. For example, 250 ids make batches of 100, 100 and 50.
				foreach (var batch in activityIds.Distinct().Batch(100))
				{
					var parameters = batch.Select((id, i) => DbQueryParameter.Create($"ActivityId{i}", id)).ToArray();
					activities.AddRange(connection.EnumerateValues(
							_activityDatabaseProvider.GetActivitiesSql(parameters.Select(p => p.Name)),
							parameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray())
						.Select(CreateActivity));
				}
				return activities.ToArray();
			}
		}

		/// <summary>
		/// Writes the common groups of the created and updated groups: keys not stored yet get a
		/// new CommonId from the sequence.
		/// </summary>
		private async Task<ActivityReportCommonGroup[]> SaveCommonGroupsAsync(IDatabaseTransaction transaction, ReportUpdate update, CancellationToken cancellationToken)
		{
			var groups = CreateCommonGroupUpdates(transaction, update, cancellationToken);
			foreach (var g in groups)
			{
				// CommonId 0 marks a key with no stored row yet. Such groups are inserted and the
				// rest updated.
				var isNew = g.CommonId == 0;
				if (isNew)
					g.CommonId = await _sequence.NextAsync(transaction, "ActivityReport/CommonGroup", cancellationToken).ConfigureAwait(false);

				// This order must match the CommonGroupTable columns, because the insert writes
				// values by position and the update names each value after the column at its
				// index.
				var values = new object[] { g.CommonId, g.CommonKey.ReportGroupType, g.CommonKey.KeyHash, g.GroupType, g.Key, g.Name, g.Color, g.Icon16, g.Icon32, g.IsBillable, g.Key.ToUpperKey() };
				await SaveCommonRowAsync(transaction, isNew, _activityDatabaseProvider.CommonGroupTable, _activityDatabaseProvider.UpdateCommonGroupSql(), values, cancellationToken).ConfigureAwait(false);
			}
			return groups;
		}

		private async Task<ActivityReportCommonGroupList[]> SaveCommonGroupListsAsync(IDatabaseTransaction transaction, ReportUpdate update, CancellationToken cancellationToken)
		{
			var groupLists = CreateCommonGroupListUpdates(transaction, update, cancellationToken);
			foreach (var gl in groupLists)
			{
				var isNew = gl.CommonId == 0;
				if (isNew)
					gl.CommonId = await _sequence.NextAsync(transaction, "ActivityReport/CommonGroupList", cancellationToken).ConfigureAwait(false);

				// The same rule holds for CommonGroupListTable: keep this order in step with its
				// columns.
				var values = new object[] { gl.CommonId, gl.CommonKey.ReportGroupType, gl.CommonKey.KeyHash, gl.Key, gl.Name, gl.Color, gl.IsBillable, gl.Key.ToUpperKey() };
				await SaveCommonRowAsync(transaction, isNew, _activityDatabaseProvider.CommonGroupListTable, _activityDatabaseProvider.UpdateCommonGroupListSql(), values, cancellationToken).ConfigureAwait(false);
			}
			return groupLists;
		}

		/// <summary>
		/// Inserts a new row, or updates the row by CommonId; the update SQL names its parameters
		/// after the table's columns.
		/// </summary>
		private static async Task SaveCommonRowAsync(IDatabaseTransaction transaction, bool isNew, DbTable table, string updateSql, object[] values, CancellationToken cancellationToken)
		{
			if (isNew)
				await transaction.InsertRowsAsync(table, new[] { DbRow.Create(values) }, cancellationToken).ConfigureAwait(false);
			else
				await transaction.ExecuteNonQueryAsync(updateSql, table.Columns.Select((c, i) => DbQueryParameter.Create(c.Name, values[i])).ToArray(), cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Gives the saved groups and group lists their common ids, and the activities without a
		/// common id the one of their group or group list.
		/// </summary>
		private static void SetCommonIds(ActivityReportUpdate update, ActivityReportCommonGroup[] commonGroups, ActivityReportCommonGroupList[] commonGroupLists)
		{
			var reportUpdate = update.ReportUpdate;
			// ToDictionary throws on a repeated CommonKey, so the saved groups must have distinct
			// keys.
			var groupIds = commonGroups.ToDictionary(g => g.CommonKey, g => g.CommonId);
			// The cached groups get the ids too, so the activity lookups below see ids assigned in
			// this update.
			foreach (var g in reportUpdate.CreateGroups.Concat(reportUpdate.UpdateGroups).Concat(reportUpdate.EntityCache.GroupCache.Values).Where(g => groupIds.ContainsKey(new ActivityReportCommonKey(g))))
				g.CommonId = groupIds[new ActivityReportCommonKey(g)];

			var groupListIds = commonGroupLists.ToDictionary(g => g.CommonKey, g => g.CommonId);
			foreach (var gl in reportUpdate.CreateGroupLists.Concat(reportUpdate.UpdateGroupLists).Concat(reportUpdate.EntityCache.GroupListCache.Values).Where(gl => groupListIds.ContainsKey(new ActivityReportCommonKey(gl))))
				gl.CommonId = groupListIds[new ActivityReportCommonKey(gl)];

			foreach (var a in update.CreateActivities.Concat(update.UpdateActivities))
			{
				// A common id already set is kept, and a group missing from the cache leaves it
				// null.
				if (a.CommonGroupId == null && a.GroupId != null)
					a.CommonGroupId = reportUpdate.EntityCache.GroupCache.GetValueOrDefault(a.GroupId.Value)?.CommonId;
				if (a.CommonGroupListId == null && a.GroupListId != null)
					a.CommonGroupListId = reportUpdate.EntityCache.GroupListCache.GetValueOrDefault(a.GroupListId.Value)?.CommonId;
			}
		}

		/// <summary>
		/// Updated rows are deleted and written again; deleted rows go with their group list
		/// items.
		/// </summary>
		private async Task SaveEntitiesAsync(IDatabaseTransaction transaction, int reportId, ReportUpdate update, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SaveEntities"))
			{
				var reportIdParameter = DbQueryParameter.Create("ReportId", reportId);
				var t = update.Timeline;
				// A null timeline leaves the stored timeline row as it is.
				if (t != null)
				{
					// Delete then insert replaces the report's timeline row.
					await transaction.ExecuteNonQueryAsync(_entityDatabaseProvider.DeleteTimelineSql(), new[] { reportIdParameter }, cancellationToken).ConfigureAwait(false);
					await transaction.InsertRowsAsync(_entityDatabaseProvider.TimelineTable, new[]
					{
						DbRow.Create(reportId, t.TimelineKey, t.PublishKey, t.Name, t.SchemaName, t.SchemaVersion?.ToString(), t.BaseSchemaName, t.BaseSchemaVersion?.ToString(),
							t.OwnerId, t.EnvironmentId, ToJson(t.Other))
					}, cancellationToken).ConfigureAwait(false);
				}

				// Updated folders are deleted along with the deleted ones and inserted again with
				// the created ones. Groups and group lists below follow the same pattern.
				await DeleteByIdsAsync(transaction, reportId, "FolderId", update.DeleteFolderIds.Concat(update.UpdateFolders.Select(f => f.FolderId)), _entityDatabaseProvider.DeleteFoldersSql, cancellationToken).ConfigureAwait(false);
				await transaction.InsertRowsAsync(_entityDatabaseProvider.FolderTable, update.CreateFolders.Concat(update.UpdateFolders)
					.Select(f => DbRow.Create(reportId, f.FolderId, f.Key, f.Name, f.Color, f.SourceId, f.CurrentChangeId.Sequence, f.CurrentChangeId.RandomValue, ToJson(f.Other)))
					.ToArray(), cancellationToken).ConfigureAwait(false);

				await DeleteByIdsAsync(transaction, reportId, "GroupId", update.DeleteGroupIds.Concat(update.UpdateGroups.Select(g => g.GroupId)), _entityDatabaseProvider.DeleteGroupsSql, cancellationToken).ConfigureAwait(false);
				await transaction.InsertRowsAsync(_entityDatabaseProvider.GroupTable, update.CreateGroups.Concat(update.UpdateGroups)
					.Select(g => DbRow.Create(reportId, g.GroupId, g.ReportGroupType, g.KeyHash, g.Key, g.Name, g.Color, g.SkipColor, g.Icon16, g.Icon32, g.FolderId, g.GroupType,
						g.IsBillable, g.CommonId, g.SourceId, g.CurrentChangeId.Sequence, g.CurrentChangeId.RandomValue, ToJson(g.Other)))
					.ToArray(), cancellationToken).ConfigureAwait(false);

				// Materialized once because both deletes below use the same ids.
				var groupListIds = update.DeleteGroupListIds.Concat(update.UpdateGroupLists.Select(gl => gl.GroupListId)).ToArray();
				await DeleteByIdsAsync(transaction, reportId, "GroupListId", groupListIds, _entityDatabaseProvider.DeleteGroupListsSql, cancellationToken).ConfigureAwait(false);
				// Items of every deleted or updated list are removed too, and the updated lists'
				// items are written again from GroupIds below.
				await DeleteByIdsAsync(transaction, reportId, "GroupListId", groupListIds, _entityDatabaseProvider.DeleteGroupListItemsSql, cancellationToken).ConfigureAwait(false);
				var groupLists = update.CreateGroupLists.Concat(update.UpdateGroupLists).ToArray();
				await transaction.InsertRowsAsync(_entityDatabaseProvider.GroupListTable, groupLists
					.Select(gl => DbRow.Create(reportId, gl.GroupListId, gl.ReportGroupType, gl.KeyHash, gl.Key, gl.Name, gl.Color, gl.IsBillable, gl.CommonId, gl.SourceId,
						gl.CurrentChangeId.Sequence, gl.CurrentChangeId.RandomValue, ToJson(gl.Other)))
					.ToArray(), cancellationToken).ConfigureAwait(false);
				await transaction.InsertRowsAsync(_entityDatabaseProvider.GroupListItemTable, groupLists
					.SelectMany(gl => (gl.GroupIds ?? new int[0]).Select((groupId, i) => DbRow.Create(reportId, gl.GroupListId, groupId, i)))
					.ToArray(), cancellationToken).ConfigureAwait(false);
			}
		}

		private static async Task DeleteByIdsAsync(IDatabaseTransaction transaction, int reportId, string idName, IEnumerable<int> ids,
			Func<IEnumerable<string>, string> getDeleteSql, CancellationToken cancellationToken)
		{
			// Duplicates are dropped and at most 100 ids go per statement, named idName plus a
			// 0-based index, with @ReportId added. No ids means no statement runs.
			foreach (var batch in ids.Distinct().Batch(100))
			{
				var parameters = batch.Select((id, i) => DbQueryParameter.Create($"{idName}{i}", id)).ToArray();
				await transaction.ExecuteNonQueryAsync(getDeleteSql(parameters.Select(p => p.Name)),
					parameters.AppendItem(DbQueryParameter.Create("ReportId", reportId)).ToArray(), cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Keeps the hours table in step with the activities: one row per clock hour an activity
		/// covers, in local time.
		/// </summary>
		private async Task UpdateActivityHoursAsync(IDatabaseTransaction transaction, int reportId, ActivityReportUpdate update, CancellationToken cancellationToken)
		{
			using (Profiler.Task("UpdateActivityHours"))
			{
				// Hours of deleted and updated activities are removed with one statement per
				// activity.
				foreach (var activityId in update.DeleteActivityIds.Concat(update.UpdateActivities.Select(a => a.ActivityId)))
				{
					await transaction.ExecuteNonQueryAsync(_activityDatabaseProvider.DeleteActivityHoursSql(),
						new[] { DbQueryParameter.Create("ReportId", reportId), DbQueryParameter.Create("ActivityId", activityId) }, cancellationToken).ConfigureAwait(false);
				}

				// Created and updated activities get their hour rows written anew, from the
				// DateTime part of StartTime and EndTime.
				await transaction.InsertRowsAsync(_activityDatabaseProvider.ActivityByHourTable, update.CreateActivities.Concat(update.UpdateActivities)
					.SelectMany(a => ActivityHours.Get(a.StartTime.DateTime, a.EndTime.DateTime).Select(hour => DbRow.Create(reportId, hour, a.ActivityId)))
					.ToArray(), cancellationToken).ConfigureAwait(false);
			}
		}

		private static string ToJson(object other)
		{
			return JsonConvert.SerializeObject(other, JsonSettings.Default);
		}
	}
}
