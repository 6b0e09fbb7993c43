using System;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// A change log schema by name and version.
    /// </summary>
    public class V3TimelineSchemaResource {
        public string Name { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// A schema type without a version sends a null Version.
        /// </summary>
        public static V3TimelineSchemaResource Create(ChangeLogSchemaType schemaType) =>
            new V3TimelineSchemaResource {Name = schemaType.Name, Version = schemaType.Version?.ToString()};

        /// <summary>
        /// A null Version comes back as null. A string that is not a valid version makes
        /// Version.Parse throw.
        /// </summary>
        public ChangeLogSchemaType CreateSchemaType() => new ChangeLogSchemaType(Name, Version == null ? null : System.Version.Parse(Version));
    }
}
