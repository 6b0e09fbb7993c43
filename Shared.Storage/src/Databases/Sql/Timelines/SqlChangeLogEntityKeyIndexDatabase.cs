using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// The entity-key index in the EntityKeyIndex table (ChangeLogKey, EntityType, EntityId, Key,
    /// LocalId).
    /// </summary>
    public class SqlChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        public Task AddAsync(IDatabaseTransaction transaction, string changeLogKey, EntityKeyItem[] items, CancellationToken cancellationToken)
        {
            // For each item, the entity's old row in this change log is deleted before the insert,
            // so an entity keeps a single key. This sends one query per item, all in the caller's
            // transaction.
            return transaction.ExecuteNonQueryAsync(items.Select((item, i) => DbQuery.Create(
                "delete from EntityKeyIndex where ChangeLogKey = @ChangeLogKey and EntityType = @EntityType and EntityId = @EntityId;"
                + "insert into EntityKeyIndex (ChangeLogKey, EntityType, EntityId, [Key], LocalId) values (@ChangeLogKey, @EntityType, @EntityId, @Key, @LocalId)",
                DbQueryParameter.Create("ChangeLogKey", changeLogKey),
                DbQueryParameter.Create("EntityType", item.EntityType),
                DbQueryParameter.Create("EntityId", item.EntityId),
                DbQueryParameter.Create("Key", item.Key),
                DbQueryParameter.Create("LocalId", item.LocalId))), cancellationToken);
        }

        public Task<EntityKeyItem[]> GetAsync(IDatabaseQueryable queryable, string changeLogKey, string entityType, string[] keys, CancellationToken cancellationToken)
        {
            // There is one parameter per key; for example, two keys give "[Key] in (@Key0,
            // @Key1)".
            var parameters = keys.Select((k, i) => DbQueryParameter.Create("Key" + i, k))
                .Concat(new[] { DbQueryParameter.Create("ChangeLogKey", changeLogKey), DbQueryParameter.Create("EntityType", entityType) })
                .ToArray();
            var sql = "select EntityType, [Key], LocalId, EntityId from EntityKeyIndex where ChangeLogKey = @ChangeLogKey and EntityType = @EntityType"
                + " and [Key] in (" + string.Join(", ", keys.Select((k, i) => "@Key" + i)) + ")";

            // The selected column order EntityType, Key, LocalId, EntityId follows the
            // EntityKeyItem constructor.
            return Task.FromResult(queryable.EnumerateValues(sql, parameters)
                .Select(r => new EntityKeyItem(r[0].AsString(), r[1].AsString(), r[2].AsInt32(), r[3].AsInt32()))
                .ToArray());
        }
    }
}
