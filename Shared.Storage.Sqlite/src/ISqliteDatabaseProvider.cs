/*
 * Abstracts the SQLite operations the storage code needs. It maps connection strings to file paths
 * and retargets connection info at another file. It also creates database files, opens connections
 * with a password, and classifies exceptions, where a null result means no classification.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteDatabaseProvider
    {
        string GetDatabasePath(string connectionString);
        SqlConnectionInfo GetConnectionInfoWithNewPath(SqlConnectionInfo connectionInfo, string newPath);
        void CreateDatabase(string databasePath);
        DbConnection CreateConnection(string connectionString);
        Task<DbConnection> OpenAsync(DbConnection connection, string password, CancellationToken cancellationToken);
        SqlDatabaseExceptionType? GetExceptionType(Exception ex);
    }
}
