using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sequences
{
    /// <summary>
    /// Named counters kept in the database, advanced inside the caller's transaction.
    /// </summary>
    public interface ISequence
    {
        /// <summary>
        /// Advances the counter and returns its new value; a new counter starts at 1.
        /// </summary>
        Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken);
    }
}
