namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// The key of an entity of a change log, with its device-local and its change-log id.
    /// </summary>
    public class EntityKeyItem
    {
        public string EntityType { get; }

        public string Key { get; }

        public int LocalId { get; }

        public int EntityId { get; }

        public EntityKeyItem(string entityType, string key, int localId, int entityId)
        {
            EntityType = entityType;
            Key = key;
            LocalId = localId;
            EntityId = entityId;
        }
    }
}
