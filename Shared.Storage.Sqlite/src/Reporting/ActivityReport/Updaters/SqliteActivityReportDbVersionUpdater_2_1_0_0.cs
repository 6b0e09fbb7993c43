using Shared.Storage.Reporting.ActivityReport.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters
{
    public class SqliteActivityReportDbVersionUpdater_2_1_0_0 : SqlActivityReportDbVersionUpdater_2_1_0_0
    {
        public SqliteActivityReportDbVersionUpdater_2_1_0_0(string upgradeScript)
        {
            // Pages rows by CommonId greater than the last one seen, for example limit 500 after
            // CommonId 1200. Ordering by CommonId keeps the paging from skipping or repeating
            // rows.
            CreateGetScript = (batchSize, tableName) =>
                string.Format(@"select CommonId, Key from {0} where CommonId > @LastCommonId order by CommonId limit {1}", tableName, batchSize);

            UpgradeScript = upgradeScript;
        }
    }
}
