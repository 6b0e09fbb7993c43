using Shared.Storage.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_3_0_0 : SqlActivityReportDbVersionUpdater_2_3_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_3_0_0(string upgradeScript)
        {
            // Pages by GroupId within @ReportId, so the order by GroupId is what keeps the batches
            // complete.
            CreateGetScript = batchSize => "select ReportId, GroupId, Name, Other from Ar_Group where ReportId=@ReportId and GroupId>@LastGroupId " +
                                           $"order by GroupId limit {batchSize}";
            UpgradeScript = upgradeScript;
            // Cuts UpperKey to its first 400 characters in both tables. SQLite substr counts from
            // 1.
            PatchUpperKeyScript = @"update Ar_CommonGroupList set UpperKey = substr(UpperKey, 1,400);update Ar_CommonGroup set UpperKey = substr(UpperKey, 1, 400)";
        }
    }
}
