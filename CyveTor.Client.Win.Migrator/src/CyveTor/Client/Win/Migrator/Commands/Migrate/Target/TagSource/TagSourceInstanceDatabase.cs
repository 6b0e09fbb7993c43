/*
 * Stores tag source instance documents through a DocumentDatabase. The constructor registers how
 * the document type maps to storage, so this mapping is in place before SaveAsync first creates a
 * record.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // Timestamp is never serialized; each one is a new random GUID in Base64. After
            // storage, the metadata callback rebuilds the document with the id converted to int
            // from the stored id. It takes the update time and timestamp from metadata and copies
            // the rest from the document.
            this.documentDatabase.Configure(DocumentConfiguration
                .Create<TagSourceInstanceDocument>()
                .SetDocumentType("")
                .SetId(x => x.TagSourceInstanceId, false)
                .SetComputedTimestamp(x => x.Timestamp, timestamp => Convert.ToBase64String(Guid.NewGuid().ToByteArray()))
                .DoNotSerialize(x => x.Timestamp)
                .SetUpdatedUtcTime(x => x.UpdatedUtcTime, false)
                .SetUpdateDocumentMetadata((document, metadata) => new TagSourceInstanceDocument(
                    Convert.ToInt32(metadata.Id),
                    document.ServiceProviderId,
                    document.Name,
                    document.StartingTags,
                    document.IsApprovedTagSource,
                    document.Settings,
                    metadata.UpdatedUtcTime,
                    metadata.Timestamp)));
        }

        public async Task<TagSourceInstanceDocument> SaveAsync(
            TagSourceInstanceDocument tagSourceInstance,
            CancellationToken cancellationToken)
        {
            // The id, update time and timestamp are read-only and cannot change on the passed-in
            // instance, so callers should read them from the returned document.
            return await this.documentDatabase
                .CreateAsync(tagSourceInstance, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
