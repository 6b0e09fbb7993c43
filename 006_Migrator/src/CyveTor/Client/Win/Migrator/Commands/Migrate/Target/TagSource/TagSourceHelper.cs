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

            var dtos = tagSourceInstanceDocuments.Select(x => new Tuple<int, TagSourceInstanceDocument>(x.ID, x.ToTagSourceInstanceDocumentDto())).ToArray();

            return dtos;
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

                    if (deleted != null)
                    {
                        migrationInfo.DeletedProjectIds.Add(deleted.ExportedSourceItemID);
                        yield return deleted;
                    }
                }
                else if (document.DynamicType == "TagAdapter")
                {
                    var deleted = sourceDatabaseReader.ReadDeletedCachedTagDocumentForTagId(document.ID, cancellationToken);

                    if (deleted != null)
                    {
                        migrationInfo.DeletedTagIds.Add(deleted.ExportedSourceItemID);
                        yield return deleted;
                    }
                }
                else
                {
                    yield return document;
                }
            }
        }

        private static TagSourceInstanceDocument ToTagSourceInstanceDocumentDto(this SourceTagSourceInstanceDocument document)
        {
            var dto = new TagSourceInstanceDocument();
            
            dto.LastModifiedAt = document.LastModifiedAt;
            dto.CreatedAt = document.CreatedAt;
            dto.DynamicType = document.DynamicType;
            dto.AssemblyQualifiedName = document.AssemblyQualifiedName;
            dto.DynamicData = JsonConvert.DeserializeObject<ExpandoObject>(document.DynamicData ?? string.Empty, JsonSettingsProvider.GetSettings());

            return dto;
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader, 
            Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            var cacheDocuments = sourceDatabaseReader.ReadTagSourceInstanceCacheDocuments(cancellationToken).ToArray();

            var dtos = migratedTagSourceInstanceIdMap.Select(x =>
            {
                var cacheDocument =
                    cacheDocuments.FirstOrDefault(z => z.TagSourceInstanceId == x.Key);

                return cacheDocument.ToTagCombinationListDto(x.Key);
            }).Where(x => x != null).ToArray();

            return dtos;
        }

        private static TagCombinationListDto ToTagCombinationListDto(this SourceTagSourceInstanceCacheDocument document, int tagSourceInstanceId)
        {
            if (document == null)
            {
                return null;
            }

            var dto = new TagCombinationListDto();

            dto.TagSourceInstanceId = tagSourceInstanceId;

            dto.Items = document.Items.Select(x => x.ToTagCombinationDto()).ToArray();
            dto.DynamicData = document.DynamicData;

            return dto;
        }
    }
}
