using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// Keeps change logs in the core database: a "ChangeLog" document per timeline and its
    /// chunks in the timeline's content and change tables. Each AddChangesAsync writes one chunk.
    /// </summary>
    public class SqlTimelineService : ITimelineService
    {
        private readonly ISqlDatabase _database;
        private readonly SqlDocumentDatabase _documentDatabase;
        private readonly ISqlTimelineDatabaseProvider _provider;

        public SqlTimelineService(ISqlDatabaseProvider databaseProvider, SqlConnectionInfo connectionInfo,
            SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider provider)
        {
            _database = databaseProvider.GetDatabase(connectionInfo);
            _documentDatabase = documentDatabase;
            _provider = provider;
            // The ChangeLogDto configuration is set on the document database given here, so every
            // user of that instance sees it.
            _documentDatabase.Configure(ChangeLogDto.CreateConfiguration());
        }

        public async Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, int? userId, SystemEnvironment environment,
            bool forceCreateRootFolder, CancellationToken cancellationToken)
        {
            var key = timeline.TimelineKey;
            using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // The change log is read inside the write transaction, so the check below and the
                // write act on the same state.
                SqlChangeLog stored = (await _documentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithIds(key), cancellationToken).ConfigureAwait(false))
                    .SingleOrDefault();
                // A timeline with no stored document starts from an empty change log.
                var storedChangeLog = stored?.ChangeLog ?? new ChangeLog(key, null, null, null, 0);
                // The caller's timeline must end at the stored last change; otherwise it is
                // behind, and writing would lose changes.
                if (!Equals(storedChangeLog.LastChangeId, timeline.GetLastChangeId()))
                    throw new DBConcurrencyException($"Change log '{key}' is at change '{storedChangeLog.LastChangeId}', not '{timeline.GetLastChangeId()}'.");

                // An empty batch writes nothing and leaves the transaction uncommitted.
                if (!changes.Any())
                    return timeline.WithChangeLog(storedChangeLog);

                // The tables are created only with the first chunk; the reads below skip timelines
                // without a document.
                if (stored == null)
                    await transaction.ExecuteScriptAsync(_provider.CreateChangeLogTablesSql(key), cancellationToken).ConfigureAwait(false);

                // Chunks are numbered 1, 2, 3 and so on, and chunk n is stored with content id n
                // and sequence n. For example, after chunk 4 the next is 5.
                var chunkNumber = (stored?.LastChunkNumber ?? 0) + 1;
                await transaction.InsertRowsAsync(_provider.GetContentTable(key),
                    new[] { DbRow.Create(chunkNumber, ChangeDto.SerializeChunk(changes.Select(ChangeDto.CreateFrom).ToArray())) },
                    cancellationToken).ConfigureAwait(false);
                await transaction.ExecuteNonQueryAsync(_provider.InsertChangeSql(key),
                    new[] { DbQueryParameter.Create("sequence", chunkNumber), DbQueryParameter.Create("contentId", chunkNumber) },
                    cancellationToken).ConfigureAwait(false);

                // The first change id is kept once it is set, the last one comes from this batch,
                // and the largest entity id is carried forward.
                var changeLog = new SqlChangeLog(
                    storedChangeLog
                        .WithChangeIds(storedChangeLog.FirstChangeId ?? changes.First().ChangeId, changes.Last().ChangeId, storedChangeLog.LastGarbageCollectedChangeId)
                        .WithMaxEntityId(Math.Max(storedChangeLog.MaxEntityId, changes.Max(c => c.EntityId))),
                    chunkNumber,
                    stored?.Timestamp);
                // The update uses the timestamp read above, so a concurrent write to the document
                // makes it fail.
                SqlChangeLog saved = stored == null
                    ? await _documentDatabase.CreateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken).ConfigureAwait(false)
                    : await _documentDatabase.UpdateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken).ConfigureAwait(false);

                // Commit comes only after the chunk and the document are both written.
                transaction.Commit();
                return timeline.WithChangeLog(saved.ChangeLog);
            }
        }

        public async Task<TimelineChanges> GetChangesAsync(string timelineKey, RandomSequence[] changeIds, CancellationToken cancellationToken)
        {
            var wanted = new HashSet<RandomSequence>(changeIds);
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                var changeLogs = await _documentDatabase.GetAsync<ChangeLogDto>(connection, DocumentQuery.All.WithIds(timelineKey), cancellationToken).ConfigureAwait(false);
                // Without the document the change tables may not exist, so the chunks are not
                // queried.
                if (!changeLogs.Any())
                    return new TimelineChanges(new Change[0]);

                // Every chunk is read and then filtered in memory. Requested ids that are not
                // found are simply left out.
                return new TimelineChanges(connection.EnumerateValues(_provider.GetChunksSql(timelineKey))
                    .SelectMany(row => ChangeDto.DeserializeChunk((byte[])row[0]))
                    .Select(dto => dto.ToChange())
                    .Where(change => wanted.Contains(change.ChangeId))
                    .ToArray());
            }
        }
    }
}
