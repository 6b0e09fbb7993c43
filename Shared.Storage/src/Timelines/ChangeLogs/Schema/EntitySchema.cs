namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public class EntitySchema
    {
        public string EntityType { get; }

        /// <summary>
        /// The value that is unique among the live entities of this type; null when there is none.
        /// </summary>
        public string KeyPropertyName { get; }

        public EntitySchema(string entityType, string keyPropertyName)
        {
            EntityType = entityType;
            KeyPropertyName = keyPropertyName;
        }
    }
}
