using System;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        public string GetDatabasePath(string connectionString)
        {
            return new SqliteConnectionStringBuilder(connectionString).DataSource;
        }

        public SqlConnectionInfo GetConnectionInfoWithNewPath(SqlConnectionInfo connectionInfo, string newPath)
        {
            var connectionString = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString) { DataSource = newPath }.ToString();
            return new SqlConnectionInfo(connectionString, connectionInfo.Password);
        }

        /// <summary>
        /// Creates an empty database file (and its folder); the first connection opened with a
        /// password encrypts it.
        /// </summary>
        public void CreateDatabase(string databasePath)
        {
            // GetFullPath makes a bare file name resolve to a folder, so the folder can always be
            // created.
            var directory = Path.GetDirectoryName(Path.GetFullPath(databasePath));
            Directory.CreateDirectory(directory);

            // Pooling is off so the file is released when the using block ends. ReadWriteCreate
            // creates the file if it is missing. No password is given.
            var connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString();
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
            }
        }

        public DbConnection CreateConnection(string connectionString)
        {
            return new SqliteConnection(connectionString);
        }

        public async Task<DbConnection> OpenAsync(DbConnection connection, string password, CancellationToken cancellationToken)
        {
            // The connection must be a SqliteConnection, or the cast throws.
            await ((SqliteConnection)connection).OpenAsync(password, false, cancellationToken).ConfigureAwait(false);
            return connection;
        }

        /// <summary>
        /// Only these primary SQLite codes are mapped. Other codes and exceptions that are not
        /// SqliteException return null.
        /// </summary>
        public SqlDatabaseExceptionType? GetExceptionType(Exception ex)
        {
            switch ((ex as SqliteException)?.SqliteErrorCode)
            {
                case SQLitePCL.raw.SQLITE_NOTADB: return SqlDatabaseExceptionType.NotADatabase;
                case SQLitePCL.raw.SQLITE_BUSY: return SqlDatabaseExceptionType.Busy;
                case SQLitePCL.raw.SQLITE_CORRUPT: return SqlDatabaseExceptionType.Corrupt;
                case SQLitePCL.raw.SQLITE_FULL: return SqlDatabaseExceptionType.Full;
                default: return null;
            }
        }
    }
}
