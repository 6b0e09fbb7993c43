using System;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// A revisioned document of the old database; the members of its compressed JSON are filled in
    /// by the derived document when it is read.
    /// </summary>
    public abstract class SourceDocument
    {
        protected SourceDocument()
        {
        }

        protected SourceDocument(Guid guid, long revisionNumber, DateTime revisionDate, long dataSize, byte[] dataCompressed)
        {
            Guid = guid;
            RevisionNumber = revisionNumber;
            RevisionDate = revisionDate;
            DataSize = dataSize;
            DataCompressed = dataCompressed;
            var json = SourceDocumentData.Decompress(dataCompressed, dataSize);
            if (!string.IsNullOrEmpty(json))
                JsonConvert.PopulateObject(json, this, JsonSettingsProvider.GetSettings());
        }

        [JsonIgnore]
        public Guid Guid { get; }
        [JsonIgnore]
        public long RevisionNumber { get; }
        [JsonIgnore]
        public DateTime RevisionDate { get; }
        [JsonIgnore]
        public long DataSize { get; }
        [JsonIgnore]
        public byte[] DataCompressed { get; }
    }
}
