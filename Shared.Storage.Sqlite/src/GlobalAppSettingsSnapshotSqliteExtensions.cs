using System.IO;
using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
    public static class GlobalAppSettingsSnapshotSqliteExtensions
    {
        /// <summary>
        /// The connection to the database file fileName in the data folder, opened with password
        /// (none when null or empty).
        /// </summary>
        public static SqlConnectionInfo GetSqliteConnectionString(this IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory, string databaseName, DatabaseTypes databaseType, string fileName, string password)
        {
            var path = Path.Combine(appSettingsSnapshot.TimelineDataPath, fileName);
            return new SqlConnectionInfo(connectionStringFactory.CreateConnectionString(path, password, true), password);
        }
    }
}
