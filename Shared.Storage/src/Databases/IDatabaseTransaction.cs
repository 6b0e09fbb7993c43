using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// A transaction on its own connection. Disposing it without Commit rolls it back.
    /// </summary>
    public interface IDatabaseTransaction : IDatabaseQueryable, IDisposable
    {
        Task<int> ExecuteNonQueryAsync(string sql, CancellationToken cancellationToken);

        Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the queries in order and returns the sum of the rows they changed.
        /// </summary>
        Task<int> ExecuteNonQueryAsync(IEnumerable<DbQuery> queries, CancellationToken cancellationToken);

        /// <summary>
        /// Inserts the rows; the values of each row are in the order of the table's columns.
        /// </summary>
        Task InsertRowsAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the action after a successful Commit, in the order added; never when the
        /// transaction rolls back.
        /// </summary>
        void ExecuteAfterCommit(Action action);

        void Commit();
    }
}
