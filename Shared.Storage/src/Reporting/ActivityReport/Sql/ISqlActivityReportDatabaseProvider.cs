using System;
using System.Collections.Generic;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	/// <summary>
	/// The SQL of the activity report tables. Parameter name lists are given without '@'. The
	/// hour queries are the @from/@to parameters of the hour ranges, by table; a null parameter
	/// leaves that end of its range open.
	/// </summary>
	public interface ISqlActivityReportDatabaseProvider
	{
		/// <summary>
		/// SqlActivityReportDatabase opens its one database from this, so every table here must
		/// live behind it.
		/// </summary>
		SqlConnectionInfo ConnectionInfo { get; }

		DbTable ActivityTable { get; }
		DbTable ActivityByHourTable { get; }
		DbTable CommonGroupTable { get; }
		DbTable CommonGroupListTable { get; }

		string DeleteActivitySql();
		string UpdateActivitySql();
		string UpdateActivityNamesSql();
		string UpdateActivityCommonGroupIdsSql();
		string UpdateActivityCommonGroupListIdsSql();
		string GetActivitiesSql(IEnumerable<string> activityIdParameters);
		string GetActivitiesByDateTimeRangeSql(IEnumerable<int> reportIds, DateTime? fromTime, DateTime? toTime);
		string DeleteActivityHoursSql();
		/// <summary>
		/// Both update SQLs must name their parameters after the columns of their table, because
		/// SaveCommonRowAsync fills them by column position.
		/// </summary>
		string UpdateCommonGroupSql();
		string UpdateCommonGroupListSql();
		/// <summary>
		/// Both run once per report marked for deletion, with the by-hour SQL before the activity
		/// SQL.
		/// </summary>
		string CollectActivityGarbageSql();
		string CollectActivityByHourGarbageSql();

		string GetCommonGroupIdsSql(IEnumerable<string> keyHashParameters);
		string GetCommonGroupListIdsSql(IEnumerable<string> keyHashParameters);
		string GetCommonGroupListSql(IEnumerable<string> keyStartParameters);
		string GetCommonGroupListSql(IEnumerable<int> commonIds);
		string GetGroupReportCommonGroupsSql(IEnumerable<string> keyHashes, byte reportGroupType);
		string GetGroupReportCommonGroupsSql(IEnumerable<int> commonIds);
		string GetGroupReportCommonGroupSql(Dictionary<byte, HashSet<string>> keyHashesByReportGroupType);
		string GetGroupReportCommonGroupListSql(Dictionary<byte, HashSet<string>> keyHashesByReportGroupType);

		string GetHourOfDayColumnSql(int shiftDayStart);
		string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart);

		string GetQueryTimesSql(IEnumerable<int> reportIds, string selectColumn, string groupByColumn,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, int[] commonIds, int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart);

		string GetTotalHoursSql(IEnumerable<int> reportIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		string GetTopGroupsSql(IEnumerable<int> reportIds, byte reportGroupType, int? maxResultCount,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		string GetTotalSecondsByReportIdsSql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		string GetTotalSecondsByReportHourSql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries);

		string GetTotalSecondsByReportDaySql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, GroupByTime dateType, DayOfWeek firstDayOfWeek, int[] hoursOfDay, int shiftDayStart);
	}
}
