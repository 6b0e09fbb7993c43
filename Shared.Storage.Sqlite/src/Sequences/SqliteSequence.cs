using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Sequences;

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Counters in the Sequences table of the database the transaction belongs to.
    /// </summary>
    public class SqliteSequence : ISequence
    {
        /// <summary>
        /// The first call for a name returns 1. Each later call returns the previous value plus
        /// one.
        /// </summary>
        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("name", name) };
            // Updating before inserting means a name already present is only incremented. A count
            // of 0 means the name is new.
            var count = await transaction.ExecuteNonQueryAsync("update Sequences set [value] = [value] + 1 where [name] = @name", parameters, cancellationToken).ConfigureAwait(false);
            if (count == 0)
                await transaction.ExecuteNonQueryAsync("insert into Sequences ([name], [value]) values (@name, 1)", parameters, cancellationToken).ConfigureAwait(false);

            // Read in the same transaction, so the value includes this call's increment: a stored
            // 4 becomes 5, and 5 is returned.
            return (await transaction.ExecuteScalarAsync("select [value] from Sequences where [name] = @name", parameters, cancellationToken).ConfigureAwait(false)).AsInt32();
        }
    }
}
