using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// What a kind of timeline holds: its entity types and their keys, and the names of its
    /// timeline file and storage package table in the old database.
    /// </summary>
    public class ChangeLogSchema
    {
        public ChangeLogSchemaType Type { get; }

        public IReadOnlyDictionary<string, EntitySchema> Entities { get; }

        public string FileName { get; }

        public string StoragePackageTableName { get; }

        public ChangeLogSchema(ChangeLogSchemaType type, string fileName, string storagePackageTableName, params EntitySchema[] entities)
        {
            Type = type;
            FileName = fileName;
            StoragePackageTableName = storagePackageTableName;
            Entities = entities.ToDictionary(e => e.EntityType);
        }

        /// <summary>
        /// Names the schema's package: type name and version.
        /// </summary>
        public string GetPackageSchemaUniqueKey()
        {
            return Type.Name + "/" + Type.Version;
        }
    }
}
