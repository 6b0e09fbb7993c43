using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
    /// <summary>
    /// The reports database: CyveTorReports.db in the data folder, under the "ActivityReport"
    /// setting. Built once, in the constructor.
    /// </summary>
    public class SqliteActivityReportDatabaseProvider
    {
        public SqlConnectionInfo ConnectionInfo { get; }

        public SqliteActivityReportDatabaseProvider(
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory)
        {
            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(connectionStringFactory, @"ActivityReport", DatabaseTypes.Other, @"CyveTorReports.db", null);
        }
    }
}
