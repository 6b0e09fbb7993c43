using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// Queries on an open connection, inside the transaction when there is one.
    /// </summary>
    public abstract class SqliteDatabaseQueryable : IDatabaseQueryable
    {
        protected SqliteConnection Connection { get; }

        protected SqliteTransaction Transaction { get; }

        protected SqliteDatabaseQueryable(SqliteConnection connection, SqliteTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// All rows are read before returning, so the reader and command are already disposed when
        /// the caller enumerates.
        /// </summary>
        public IEnumerable<object[]> EnumerateValues(string sql, params DbQueryParameter[] parameters)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    rows.Add(ReadValues(reader));
            }

            return rows;
        }

        public async Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
            {
                return await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The whole script goes as one command text, so multiple statements run in one call.
        /// </summary>
        public async Task ExecuteScriptAsync(string script, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(script, null))
            {
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Commands join the transaction when there is one. Microsoft.Data.Sqlite rejects a command
        /// without it while a transaction is open on the connection.
        /// </summary>
        protected SqliteCommand CreateCommand(string sql, DbQueryParameter[] parameters)
        {
            return SqliteCommands.Create(Connection, Transaction, sql, parameters);
        }

        /// <summary>
        /// Values come in column order, and null columns come back as DBNull.Value.
        /// </summary>
        protected static object[] ReadValues(SqliteDataReader reader)
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            return values;
        }
    }
}
