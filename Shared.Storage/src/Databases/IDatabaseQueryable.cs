using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// Reads from a database, through a connection or inside a transaction.
    /// </summary>
    public interface IDatabaseQueryable
    {
        /// <summary>
        /// The rows of the query, one value per column; NULL is read as DBNull.
        /// </summary>
        IEnumerable<object[]> EnumerateValues(string sql, params DbQueryParameter[] parameters);

        Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Runs a script of several statements.
        /// </summary>
        Task ExecuteScriptAsync(string script, CancellationToken cancellationToken);
    }
}
