/*
 * Saves statistics groups to a document database. The constructor registers once how
 * StatisticsGroupDto maps to a document. SaveAsync then sends each group to create or update
 * depending on its id. Because the DTO is immutable, the metadata callback builds a new group
 * carrying the stored id, timestamp and update time.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // The key is the Base64 of the group's full JSON, so any change in content gives a
            // different key. The next timestamp is computed by parsing the current one and taking
            // the next value of its sequence. The timestamp itself is left out of the stored
            // document, and metadata ids are turned into int with Convert.ToInt32.
            this.documentDatabase.Configure(DocumentConfiguration.Create<StatisticsGroupDto>()
                .SetDocumentType("StatisticsGroups")
                .SetId(y => y.StatisticsGroupId, false)
                .SetComputedKey(y => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(y))))
                .SetUpdatedUtcTime(y => y.UpdatedUtcTime, false)
                .SetComputedTimestamp(y => y.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(y => y.Timestamp)
                .SetUpdateDocumentMetadata((dto, metadata) => dto.SetMetadata(Convert.ToInt32(metadata.Id), metadata.Timestamp, metadata.UpdatedUtcTime)));
        }

        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // Id 0 marks a group never stored, as built by the short StatisticsGroupDto
            // constructor; any other id updates the existing document.
            if (statisticsGroup.StatisticsGroupId == 0)
            {
                return await this.documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await this.documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
