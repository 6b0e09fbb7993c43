using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// Finds the entities of a change log by key.
    /// </summary>
    public interface IChangeLogEntityKeyIndexDatabase
    {
        /// <summary>
        /// Adds the items, replacing the item an entity had before.
        /// </summary>
        Task AddAsync(IDatabaseTransaction transaction, string changeLogKey, EntityKeyItem[] items, CancellationToken cancellationToken);

        Task<EntityKeyItem[]> GetAsync(IDatabaseQueryable queryable, string changeLogKey, string entityType, string[] keys, CancellationToken cancellationToken);
    }
}
