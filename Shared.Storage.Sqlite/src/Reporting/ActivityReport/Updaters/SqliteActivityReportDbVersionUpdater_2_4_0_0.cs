using Shared.Storage.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_4_0_0 : SqlActivityReportDbVersionUpdater_2_4_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_4_0_0(string upgradeScript)
        {
            UpgradeScript = upgradeScript;
            DeleteTableContentsScript = @"delete from Ar_ActivityByHour";
            // Every activity gets its start hour. An activity whose end, minus one second, falls
            // exactly one hour later also gets that hour; the second is subtracted so that an end
            // on the hour does not count. Example: 10:20–11:00 gives 10:00 only, while 10:20–11:30
            // gives 10:00 and 11:00.
            CreateGetInsertAllSingleHourActivitiesScript =
                @"insert into Ar_ActivityByHour(ReportId, Hour, ActivityId) " +
                 "select ReportId, datetime(strftime('%Y-%m-%dT%H:00:00', StartLocalTime)) as Hour, ActivityId from Ar_Activity " +
                 "union all " +
                 "select ReportId, datetime(strftime('%Y-%m-%dT%H:00:00', datetime(EndLocalTime, '-1 second'))) as Hour, ActivityId from Ar_Activity " +
                        "where (julianday(date(EndLocalTime, '-1 second')) - julianday(date(StartLocalTime))) *24 + strftime('%H', datetime(EndLocalTime, '-1 second')) - strftime('%H', StartLocalTime) = 1";

            // Selects only activities whose hour difference is above 1, computed as days × 24 plus
            // the end hour minus the start hour (23:30 to 02:10 the next day gives 24 + 2 − 23 =
            // 3). The set-based insert skips these rows, and here they are read per report in
            // ActivityId pages.
            CreateGetScript = batchSize =>
                "select StartLocalTime, EndLocalTime, ActivityId from Ar_Activity where ReportId=@ReportId and ActivityId > @LastActivityId " +
                "and (julianday(date(EndLocalTime, '-1 second')) - julianday(date(StartLocalTime))) *24 + strftime('%H', datetime(EndLocalTime, '-1 second')) - strftime('%H', StartLocalTime) > 1 " +
                    $"order by ActivityId limit {batchSize}";
        }
    }
}
