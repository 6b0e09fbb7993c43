using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
    /// <summary>
    /// The reports database: CyveTorReports.db in the data folder, under the "ActivityReport"
    /// setting. Built once, in the constructor. Also the SQL of the activity report tables, which
    /// start with TablePrefix.
    /// </summary>
    public class SqliteActivityReportDatabaseProvider : ISqlActivityReportDatabaseProvider
    {
        /// <summary>
        /// The SQL below writes the prefix literally as "Ar_"; renaming one means renaming both.
        /// </summary>
        public const string TablePrefix = "Ar_";

        /// <summary>
        /// ReportId and ActivityId must stay first: UpdateActivitySql skips two columns as the key.
        /// The select lists return columns in this order.
        /// </summary>
        private const string ActivityColumns = "ReportId, ActivityId, Name, GroupId, CommonGroupId, GroupListId, CommonGroupListId, IsActive, IsBillable, " +
            "StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, Notes, RelatedActivityId, SourceId, CurrentChangeSequence, CurrentChangeRandomValue, Other";
        /// <summary>
        /// CommonId must stay first in both lists: UpdateByCommonIdSql skips the first column as
        /// the key.
        /// </summary>
        private const string CommonGroupColumns = "CommonId, ReportGroupType, KeyHash, GroupType, Key, Name, Color, Icon16, Icon32, IsBillable";
        private const string CommonGroupListColumns = "CommonId, ReportGroupType, KeyHash, Key, Name, Color, IsBillable";

        public SqlConnectionInfo ConnectionInfo { get; }

        public DbTable ActivityTable { get; } = CreateTable("Activity", ActivityColumns);
        public DbTable ActivityByHourTable { get; } = CreateTable("ActivityByHour", "ReportId, Hour, ActivityId");
        /// <summary>
        /// UpperKey is in the table, so updates set it, but not in the select lists; the like
        /// search matches on it.
        /// </summary>
        public DbTable CommonGroupTable { get; } = CreateTable("CommonGroup", CommonGroupColumns + ", UpperKey");
        public DbTable CommonGroupListTable { get; } = CreateTable("CommonGroupList", CommonGroupListColumns + ", UpperKey");

        public SqliteActivityReportDatabaseProvider(
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory)
        {
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(connectionStringFactory, @"ActivityReport", DatabaseTypes.Other, @"CyveTorReports.db", null);
        }

        public string DeleteActivitySql() => "delete from Ar_Activity where ReportId = @ReportId and ActivityId = @ActivityId";

        public string UpdateActivitySql() =>
            "update Ar_Activity set " + string.Join(", ", ActivityTable.Columns.Skip(2).Select(c => $"{c.Name} = @{c.Name}")) +
            " where ReportId = @ReportId and ActivityId = @ActivityId";

        public string UpdateActivityNamesSql() => "update Ar_Activity set Name = @Name, IsBillable = @IsBillable where ReportId = @ReportId and GroupListId = @GroupListId";

        public string UpdateActivityCommonGroupIdsSql() => "update Ar_Activity set CommonGroupId = @CommonGroupId where ReportId = @ReportId and GroupId = @GroupId";

        public string UpdateActivityCommonGroupListIdsSql() => "update Ar_Activity set CommonGroupListId = @CommonGroupListId where ReportId = @ReportId and GroupListId = @GroupListId";

        public string GetActivitiesSql(IEnumerable<string> activityIdParameters) =>
            $"select {ActivityColumns} from Ar_Activity where ReportId = @ReportId and ActivityId in ({Parameters(activityIdParameters)})";

        /// <summary>
        /// Keeps activities overlapping [fromTime, toTime): with 08:00–09:00, one at 07:30–08:10 is
        /// in, one ending at 08:00 is out. Times compare as text, so the stored format must match
        /// DateText.
        /// </summary>
        public string GetActivitiesByDateTimeRangeSql(IEnumerable<int> reportIds, DateTime? fromTime, DateTime? toTime) =>
            $"select {ActivityColumns} from Ar_Activity where ReportId in ({Numbers(reportIds)})" +
            (toTime == null ? "" : $" and StartLocalTime < '{DateText(toTime.Value)}'") +
            (fromTime == null ? "" : $" and EndLocalTime > '{DateText(fromTime.Value)}'") +
            " order by ReportId, StartLocalTime";

        public string DeleteActivityHoursSql() => "delete from Ar_ActivityByHour where ReportId = @ReportId and ActivityId = @ActivityId";

        public string UpdateCommonGroupSql() => UpdateByCommonIdSql(CommonGroupTable);

        public string UpdateCommonGroupListSql() => UpdateByCommonIdSql(CommonGroupListTable);

        /// <summary>
        /// At most 1000 rows per run, so each statement stays short; a large report takes several
        /// runs.
        /// </summary>
        public string CollectActivityGarbageSql() => "delete from Ar_Activity where rowid in (select rowid from Ar_Activity where ReportId = @ReportId limit 1000)";

        public string CollectActivityByHourGarbageSql() => "delete from Ar_ActivityByHour where rowid in (select rowid from Ar_ActivityByHour where ReportId = @ReportId limit 1000)";

        public string GetCommonGroupIdsSql(IEnumerable<string> keyHashParameters) =>
            $"select CommonId, KeyHash from Ar_CommonGroup where ReportGroupType = @ReportGroupType and KeyHash in ({Parameters(keyHashParameters)})";

        public string GetCommonGroupListIdsSql(IEnumerable<string> keyHashParameters) =>
            $"select CommonId, KeyHash from Ar_CommonGroupList where ReportGroupType = @ReportGroupType and KeyHash in ({Parameters(keyHashParameters)})";

        /// <summary>
        /// Each parameter is a whole like pattern against UpperKey; patterns are joined by or.
        /// </summary>
        public string GetCommonGroupListSql(IEnumerable<string> keyStartParameters) =>
            $"select {CommonGroupListColumns} from Ar_CommonGroupList where ReportGroupType = @ReportGroupType and (" +
            string.Join(" or ", keyStartParameters.Select(p => "UpperKey like @" + p)) + ")";

        public string GetCommonGroupListSql(IEnumerable<int> commonIds) =>
            $"select {CommonGroupListColumns} from Ar_CommonGroupList where CommonId in ({Numbers(commonIds)})";

        /// <summary>
        /// Literals are quoted by Texts: a'b becomes 'a''b'.
        /// </summary>
        public string GetGroupReportCommonGroupsSql(IEnumerable<string> keyHashes, byte reportGroupType) =>
            $"select {CommonGroupColumns} from Ar_CommonGroup where ReportGroupType = {reportGroupType} and KeyHash in ({Texts(keyHashes)})";

        public string GetGroupReportCommonGroupsSql(IEnumerable<int> commonIds) =>
            $"select {CommonGroupColumns} from Ar_CommonGroup where CommonId in ({Numbers(commonIds)})";

        /// <summary>
        /// One bracket per group type, joined by or: (ReportGroupType = 1 and KeyHash in ('x',
        /// 'y')).
        /// </summary>
        public string GetGroupReportCommonGroupSql(Dictionary<byte, HashSet<string>> keyHashesByReportGroupType) =>
            GetCommonIdsSql("Ar_CommonGroup", keyHashesByReportGroupType);

        public string GetGroupReportCommonGroupListSql(Dictionary<byte, HashSet<string>> keyHashesByReportGroupType) =>
            GetCommonIdsSql("Ar_CommonGroupList", keyHashesByReportGroupType);

        /// <summary>
        /// The clock hour (0-23) of the hour row.
        /// </summary>
        public string GetHourOfDayColumnSql(int shiftDayStart) => "cast(strftime('%H', Hour) as integer)";

        /// <summary>
        /// The first day of the period the hour belongs to, days starting shiftDayStart hours
        /// after midnight.
        /// </summary>
        public string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart)
        {
            // With shiftDayStart 6, 05:00 moves to 23:00 of the day before, so it counts on that
            // day.
            var day = Shift(hourColumn, shiftDayStart);
            switch (dateType)
            {
                case GroupByTime.Day:
                    return $"date({day})";
                case GroupByTime.Week:
                    // %w counts Sunday as 0, like DayOfWeek. Days back = (w - first + 7) % 7: a
                    // Sunday with Monday first goes back 6 days, giving the modifier '-6 days'.
                    return $"date({day}, '-' || ((cast(strftime('%w', {day}) as integer) - {(int)firstDayOfWeek} + 7) % 7) || ' days')";
                case GroupByTime.Month:
                    return $"date({day}, 'start of month')";
                case GroupByTime.Year:
                    return $"date({day}, 'start of year')";
                default:
                    throw new ArgumentOutOfRangeException(nameof(dateType), dateType, "Unknown GroupByTime");
            }
        }

        /// <summary>
        /// Columns: total seconds, common group id, then the select column (the group-by column
        /// when null).
        /// </summary>
        public string GetQueryTimesSql(IEnumerable<int> reportIds, string selectColumn, string groupByColumn,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, int[] commonIds, int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart) =>
            $"select sum(Seconds), CommonGroupId, {selectColumn ?? groupByColumn} from {HourRows(reportIds, hourQueries)} where CommonGroupId is not null" +
            CommonIds(commonIds) + Filters(hoursOfDay, daysOfWeek, shiftDayStart) +
            $" group by CommonGroupId, {groupByColumn}";

        public string GetTotalHoursSql(IEnumerable<int> reportIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart) =>
            $"select sum(Seconds) from {HourRows(reportIds, hourQueries)} where {GroupType(reportGroupType)}" + Filters(hoursOfDay, daysOfWeek, shiftDayStart);

        /// <summary>
        /// Largest totals first; no maxResultCount returns every group.
        /// </summary>
        public string GetTopGroupsSql(IEnumerable<int> reportIds, byte reportGroupType, int? maxResultCount,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart) =>
            $"select CommonGroupId, sum(Seconds) TotalSeconds from {HourRows(reportIds, hourQueries)} where {GroupType(reportGroupType)}" + Filters(hoursOfDay, daysOfWeek, shiftDayStart) +
            " group by CommonGroupId order by TotalSeconds desc" + (maxResultCount == null ? "" : $" limit {maxResultCount.Value}");

        public string GetTotalSecondsByReportIdsSql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart) =>
            $"select ReportId, sum(Seconds) from {HourRows(reportIds, hourQueries)} where {GroupType(reportGroupType)}" + CommonIds(commonGroupIds) +
            Filters(hoursOfDay, daysOfWeek, shiftDayStart) + " group by ReportId";

        public string GetTotalSecondsByReportHourSql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries) =>
            $"select ReportId, Hour, sum(Seconds) from {HourRows(reportIds, hourQueries)} where {GroupType(reportGroupType)}" + CommonIds(commonGroupIds) +
            " group by ReportId, Hour";

        public string GetTotalSecondsByReportDaySql(IEnumerable<int> reportIds, int[] commonGroupIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries, GroupByTime dateType, DayOfWeek firstDayOfWeek, int[] hoursOfDay, int shiftDayStart) =>
            $"select ReportId, {GetDateSql("Hour", dateType, firstDayOfWeek, shiftDayStart)} Date, sum(Seconds) from {HourRows(reportIds, hourQueries)} where {GroupType(reportGroupType)}" +
            CommonIds(commonGroupIds) + Filters(hoursOfDay, null, shiftDayStart) + " group by ReportId, Date";

        /// <summary>
        /// One row per activity and clock hour it covers within the hour ranges, with the seconds
        /// of the activity in that hour.
        /// </summary>
        private static string HourRows(IEnumerable<int> reportIds, Dictionary<TableHourQueryKey, Tuple<DbQueryParameter, DbQueryParameter>[]> hourQueries)
        {
            // No ranges for the hour table means every hour of the reports.
            var ranges = hourQueries.GetValueOrDefault(TableHourQueryKey.ActivityByHour) ?? new Tuple<DbQueryParameter, DbQueryParameter>[0];
            // Either bound may be missing; "1 = 1" keeps a bracket valid when both are: (h.Hour >=
            // @p0 and 1 = 1).
            var rangeSql = string.Join(" or ", ranges.Select(r => "(" + string.Join(" and ",
                new[] { r.Item1 == null ? null : "h.Hour >= @" + r.Item1.Name, r.Item2 == null ? null : "h.Hour < @" + r.Item2.Name, "1 = 1" }.Where(s => s != null)) + ")"));

            // Seconds of the activity within the hour: min(end, hour + 1) - max(start, hour), in
            // days times 86400. An activity 10:20–12:00 gets 2400 for hour 10:00. Rounded to
            // absorb julianday's floating error.
            return "(select a.ReportId, a.ActivityId, a.CommonGroupId, h.Hour, " +
                   "cast(round((min(julianday(a.EndLocalTime), julianday(h.Hour, '+1 hour')) - max(julianday(a.StartLocalTime), julianday(h.Hour))) * 86400) as integer) Seconds " +
                   "from Ar_ActivityByHour h join Ar_Activity a on a.ReportId = h.ReportId and a.ActivityId = h.ActivityId " +
                   $"where h.ReportId in ({Numbers(reportIds)})" + (ranges.Length == 0 ? "" : $" and ({rangeSql})") + ") r";
        }

        /// <summary>
        /// Group type is resolved through Ar_CommonGroup; rows without a common group never match.
        /// </summary>
        private static string GroupType(byte reportGroupType) =>
            $"CommonGroupId in (select CommonId from Ar_CommonGroup where ReportGroupType = {reportGroupType})";

        private static string CommonIds(int[] commonIds) => commonIds == null ? "" : $" and CommonGroupId in ({Numbers(commonIds)})";

        /// <summary>
        /// Hours of day use the clock hour; days of week use the shifted day, so with a shift of 6,
        /// Monday 03:00 counts as Sunday.
        /// </summary>
        private static string Filters(int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart) =>
            (hoursOfDay == null ? "" : $" and cast(strftime('%H', Hour) as integer) in ({Numbers(hoursOfDay)})") +
            (daysOfWeek == null ? "" : $" and cast(strftime('%w', {Shift("Hour", shiftDayStart)}) as integer) in ({Numbers(daysOfWeek.Select(d => (int)d))})");

        /// <summary>
        /// shiftDayStart 6 gives datetime(Hour, '-6 hours'); a negative shift moves later.
        /// </summary>
        private static string Shift(string hourColumn, int shiftDayStart) => $"datetime({hourColumn}, '{-shiftDayStart} hours')";

        private static string GetCommonIdsSql(string table, Dictionary<byte, HashSet<string>> keyHashesByReportGroupType) =>
            $"select CommonId, ReportGroupType, KeyHash from {table} where " +
            string.Join(" or ", keyHashesByReportGroupType.Select(kv => $"(ReportGroupType = {kv.Key} and KeyHash in ({Texts(kv.Value)}))"));

        private static string UpdateByCommonIdSql(DbTable table) =>
            $"update {table.Name} set {string.Join(", ", table.Columns.Skip(1).Select(c => $"{c.Name} = @{c.Name}"))} where CommonId = @CommonId";

        private static string Parameters(IEnumerable<string> names) => string.Join(", ", names.Select(n => "@" + n));

        /// <summary>
        /// Invariant culture keeps the minus sign and digits plain in SQL.
        /// </summary>
        private static string Numbers(IEnumerable<int> values) => string.Join(", ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// Doubles each quote, as SQL literals require.
        /// </summary>
        private static string Texts(IEnumerable<string> values) => string.Join(", ", values.Select(v => "'" + v.Replace("'", "''") + "'"));

        /// <summary>
        /// Kind is ignored; the clock value is written as it stands.
        /// </summary>
        private static string DateText(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Splits on commas and trims, so "ReportId, Hour" gives columns ReportId and Hour.
        /// </summary>
        private static DbTable CreateTable(string name, string columns) =>
            DbTable.Create(TablePrefix + name, columns.Split(',').Select(c => DbColumn.Create<object>(c.Trim())).ToArray());
    }
}
