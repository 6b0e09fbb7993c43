using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// One SQLite database file; each connection is opened and keyed with the password.
    /// </summary>
    public class SqliteDatabase : ISqlDatabase
    {
        private readonly string _connectionString;
        private readonly string _password;

        public SqliteDatabase(string connectionString, string password)
        {
            _connectionString = connectionString;
            _password = password;
        }

        public async Task<IDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
        {
            return new SqliteDatabaseConnection(await OpenAsync(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// The transaction owns the new connection, and disposing it closes the connection.
        /// </summary>
        public async Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
        {
            return new SqliteDatabaseTransaction(await OpenAsync(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// If opening or keying fails, the connection is disposed before rethrowing, so no unopened
        /// connection is left holding resources.
        /// </summary>
        private async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
        {
            var connection = new SqliteConnection(_connectionString);
            try
            {
                await connection.OpenAsync(_password, false, cancellationToken).ConfigureAwait(false);
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
