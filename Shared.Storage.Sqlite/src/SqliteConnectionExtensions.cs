using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    public static class SqliteConnectionExtensions
    {
        /// <summary>
        /// Opens the connection and keys it with the password (none when null or empty). With
        /// checkPassword the database is read once, so a wrong password throws SqliteException
        /// 26 (not a database) here instead of at the first query.
        /// </summary>
        public static async Task OpenAsync(this SqliteConnection connection, string password, bool checkPassword, CancellationToken cancellationToken)
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(password))
            {
                // Quoted here, not through SQLite: before the key is set, every statement that
                // SQLite prepares reads the encrypted file and fails.
                var quotedPassword = "'" + password.Replace("'", "''") + "'";
                await connection.ExecuteNonQueryAsync($"PRAGMA key = {quotedPassword}", null, cancellationToken).ConfigureAwait(false);
            }

            if (checkPassword)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "select count(*) from sqlite_master";
                    await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The value as an SQL string literal, for statements that take no parameters (PRAGMA,
        /// ATTACH).
        /// </summary>
        public static async Task<string> QuoteAsync(this SqliteConnection connection, string value, CancellationToken cancellationToken)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "select quote(@value)";
                command.Parameters.AddWithValue("@value", value);
                return (string)await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public static async Task<int> ExecuteNonQueryAsync(this SqliteConnection connection, string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = SqliteCommands.Create(connection, null, sql, parameters))
            {
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
