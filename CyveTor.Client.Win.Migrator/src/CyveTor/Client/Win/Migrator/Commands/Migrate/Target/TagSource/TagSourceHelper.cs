using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var tagSourceInstanceDocuments = sourceDatabaseReader.ReadTagSourceInstanceDocuments(cancellationToken)
                .SkipDeleted(sourceDatabaseReader, migrationInfo, cancellationToken);

            return tagSourceInstanceDocuments.Select(x => new Tuple<int, TagSourceInstanceDocument>(x.ID, x.ToTagSourceInstanceDocumentDto())).ToArray();
        }

        private static IEnumerable<SourceTagSourceInstanceDocument> SkipDeleted(
            this IEnumerable<SourceTagSourceInstanceDocument> documents, SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            foreach (var document in documents)
            {
                if (document.DynamicType == "ProjectAdapter")
                {
                    var deleted = sourceDatabaseReader.ReadDeletedProjectCacheDocumentForProjectId(document.ID, cancellationToken);

                    // A deleted project is recorded and left out; a live one is taken over.
                    if (deleted != null)
                    {
                        migrationInfo.DeletedProjectIds.Add(deleted.ExportedSourceItemID);
                        continue;
                    }

                    yield return document;
                }
                else if (document.DynamicType == "TagAdapter")
                {
                    var deleted = sourceDatabaseReader.ReadDeletedCachedTagDocumentForTagId(document.ID, cancellationToken);

                    if (deleted != null)
                    {
                        migrationInfo.DeletedTagIds.Add(deleted.ExportedSourceItemID);
                        continue;
                    }

                    yield return document;
                }
                else
                {
                    yield return document;
                }
            }
        }

        private static TagSourceInstanceDocument ToTagSourceInstanceDocumentDto(this SourceTagSourceInstanceDocument document)
        {
            // The tag source's type names its service provider; its dynamic data becomes its settings.
            return new TagSourceInstanceDocument(
                0,
                document.DynamicType,
                null,
                null,
                false,
                JsonConvert.DeserializeObject<ExpandoObject>(document.DynamicData ?? string.Empty, JsonSettingsProvider.GetSettings()),
                document.LastModifiedAt,
                null);
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader, 
            Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            var cacheDocuments = sourceDatabaseReader.ReadTagSourceInstanceCacheDocuments(cancellationToken).ToArray();

            return migratedTagSourceInstanceIdMap.Select(x =>
            {
                var cacheDocument =
                    cacheDocuments.FirstOrDefault(z => z.TagSourceInstanceId == x.Key);

                return cacheDocument.ToTagCombinationListDto(x.Value);
            }).Where(x => x != null).ToArray();
        }

        private static TagCombinationListDto ToTagCombinationListDto(this SourceTagSourceInstanceCacheDocument document, int tagSourceInstanceId)
        {
            if (document == null)
            {
                return null;
            }

            var dto = new TagCombinationListDto();

            // One list per tag source instance, under the instance's id.
            dto.TagCombinationListId = tagSourceInstanceId;
            dto.TagSourceInstanceId = tagSourceInstanceId;

            dto.TagCombinations = document.Items.Select(x => new TagCombinationDto(x.Tags, x.Notes)).ToArray();
            dto.DynamicData = document.DynamicData;

            return dto;
        }
    }
}
