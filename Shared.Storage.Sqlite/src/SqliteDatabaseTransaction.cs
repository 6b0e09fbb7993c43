using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// A transaction that owns its connection: disposing it rolls back what is not committed and
    /// closes the connection.
    /// </summary>
    public class SqliteDatabaseTransaction : SqliteDatabaseQueryable, IDatabaseTransaction
    {
        private readonly List<Action> _afterCommitActions = new List<Action>();

        /// <summary>
        /// The connection must already be open, because the transaction begins in the constructor.
        /// </summary>
        public SqliteDatabaseTransaction(SqliteConnection connection)
            : base(connection, connection.BeginTransaction())
        {
        }

        public Task<int> ExecuteNonQueryAsync(string sql, CancellationToken cancellationToken)
        {
            return ExecuteNonQueryAsync(sql, null, cancellationToken);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
            {
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<int> ExecuteNonQueryAsync(IEnumerable<DbQuery> queries, CancellationToken cancellationToken)
        {
            var count = 0;
            foreach (var query in queries)
                count += await ExecuteNonQueryAsync(query.Sql, query.Parameters, cancellationToken).ConfigureAwait(false);

            return count;
        }

        public async Task InsertRowsAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            var columns = table.Columns;
            var sql = $"insert into [{table.Name}] ({string.Join(", ", columns.Select(c => "[" + c.Name + "]"))}) "
                + $"values ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";

            foreach (var row in rows)
            {
                var parameters = row.Values.Select((v, i) => DbQueryParameter.Create("p" + i, v)).ToArray();
                await ExecuteNonQueryAsync(sql, parameters, cancellationToken).ConfigureAwait(false);
            }
        }

        public void ExecuteAfterCommit(Action action)
        {
            _afterCommitActions.Add(action);
        }

        /// <summary>
        /// The actions run only after a successful commit. If Commit throws, none of them run. If
        /// an action throws, the later actions are skipped and the list is not cleared.
        /// </summary>
        public void Commit()
        {
            Transaction.Commit();

            foreach (var action in _afterCommitActions)
                action();
            _afterCommitActions.Clear();
        }

        /// <summary>
        /// The transaction is disposed before the connection, so work that was not committed is
        /// rolled back first.
        /// </summary>
        public void Dispose()
        {
            Transaction.Dispose();
            Connection.Dispose();
        }
    }
}
