using Shared.Storage.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    /// <summary>
    /// Only the script differs for SQLite; the steps come from the base class.
    /// </summary>
    public class SqliteActivityReportDbVersionUpdater_2_2_0_0 : SqlActivityReportDbVersionUpdater_2_2_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_2_0_0(string upgradeScript)
        {
            UpgradeScript = upgradeScript;
        }
    }
}
