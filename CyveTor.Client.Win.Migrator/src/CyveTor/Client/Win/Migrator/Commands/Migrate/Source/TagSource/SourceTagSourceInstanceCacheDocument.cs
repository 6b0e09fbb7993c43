using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// The cached tag combinations of one tag-source instance.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument : SourceDocument
    {
        /// <summary>
        /// OwnerInstanceGuid has no setter, so it stays Guid.Empty when this constructor is used.
        /// </summary>
        public SourceTagSourceInstanceCacheDocument()
        {
        }

        public SourceTagSourceInstanceCacheDocument(Guid guid, Guid ownerInstanceGuid, long revisionNumber, DateTime revisionDate, long dataSize, byte[] dataCompressed)
            : base(guid, revisionNumber, revisionDate, dataSize, dataCompressed)
        {
            OwnerInstanceGuid = ownerInstanceGuid;
        }

        public Guid OwnerInstanceGuid { get; }
        /// <summary>
        /// No constructor sets these members; they are assigned after construction.
        /// </summary>
        public int TagSourceInstanceId { get; set; }
        public SourceTagCombination[] Items { get; set; }
        public string DynamicData { get; set; }
    }

    public class SourceTagCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
