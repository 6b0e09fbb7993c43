using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// A tag-source instance (a plug-in's tag provider) with its settings and dynamic data.
    /// </summary>
    public class SourceTagSourceInstanceDocument : SourceDocument
    {
        public SourceTagSourceInstanceDocument()
        {
        }

        public SourceTagSourceInstanceDocument(Guid guid, long revisionNumber, DateTime revisionDate, long dataSize, byte[] dataCompressed)
            : base(guid, revisionNumber, revisionDate, dataSize, dataCompressed)
        {
        }

        /// <summary>
        /// Every member here is settable, and the constructor sets only the base document's values.
        /// </summary>
        public int ID { get; set; }
        public string DynamicType { get; set; }
        public string ExportedSourceItemID { get; set; }
        public DateTime LastModifiedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public string AssemblyQualifiedName { get; set; }
        public string DynamicData { get; set; }
        public string Settings { get; set; }
        /// <summary>
        /// Settings, DynamicData and Serialized are held as text, and nothing here parses them.
        /// </summary>
        public string Serialized { get; set; }
    }
}
