using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite
{
    public class SqliteSqlDatabaseProvider : ISqlDatabaseProvider
    {
        /// <summary>
        /// This keeps the connection string as given, so pooling follows its settings.
        /// </summary>
        public ISqlDatabase GetDatabase(SqlConnectionInfo connectionInfo)
        {
            return new SqliteDatabase(connectionInfo.ConnectionString, connectionInfo.Password);
        }

        /// <summary>
        /// A database whose connections close the file when disposed, so it can be moved or
        /// replaced afterwards.
        /// </summary>
        public ISqlDatabase GetNonConnectionPooledDatabase(SqlConnectionInfo connectionInfo)
        {
            var connectionString = new SqliteConnectionStringBuilder(connectionInfo.ConnectionString) { Pooling = false }.ToString();
            return new SqliteDatabase(connectionString, connectionInfo.Password);
        }

        /// <summary>
        /// Clears the pools of every SQLite database in the process, not only one.
        /// </summary>
        public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
        {
            SqliteConnection.ClearAllPools();
            return Task.CompletedTask;
        }
    }
}
