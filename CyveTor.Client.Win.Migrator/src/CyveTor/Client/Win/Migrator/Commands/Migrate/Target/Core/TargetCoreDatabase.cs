using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Oblatix.CyveTor.Shared.Profiling;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// Target Core database.
    /// </summary>
    public class TargetCoreDatabase
    {
        private readonly SqlDocumentDatabase coreDocumentDatabase;
        private readonly ISqlTimelineDatabaseProvider coreTimelineDatabaseProvider;

        public TargetCoreDatabase(SqlDocumentDatabase coreDocumentDatabase, ISqlTimelineDatabaseProvider coreTimelineDatabaseProvider)
        {
            this.coreDocumentDatabase = coreDocumentDatabase;
            this.coreTimelineDatabaseProvider = coreTimelineDatabaseProvider;

            coreDocumentDatabase.Configure(ChangeLogDto.CreateConfiguration());
            coreDocumentDatabase.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .SetDocumentType("ViewTimeline")
                .SetId(x => x.TimelineId, true)
                .SetUpdatedUtcTime(x => x.UpdatedUtcTime, false)
                .SetComputedTimestamp(x => x.Timestamp, t => global::Shared.Storage.RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(x => x.Timestamp)
                .DoNotSerialize(x => x.Id)
                .DoNotSerialize(x => x.Name)
                .DoNotSerialize(x => x.Type)
                .DoNotSerialize(x => x.BackupId)
                .SetUpdateDocumentMetadata((x, metadata) =>
                {
                    x.TimelineId = Convert.ToInt32(metadata.Id);
                    x.Timestamp = metadata.Timestamp;
                    return x;
                }));
            // Environment documents and the recorded source database: a name and a value each.
            coreDocumentDatabase.Configure(DocumentConfiguration.Create<StringPair>()
                .SetDocumentType("Environment")
                .SetId(x => x.FirstValue, false)
                .DisableSequence());
        }

        /// <summary>
        /// Creates the change log of a new timeline: its content and change tables and its
        /// ChangeLog document, empty.
        /// </summary>
        public async Task<SqlChangeLog> CreateChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (Profiler.Task("CreateChangeLogAsync"))
            {
                await transaction.ExecuteScriptAsync(this.coreTimelineDatabaseProvider.CreateChangeLogTablesSql(changeLogKey), cancellationToken).ConfigureAwait(false);
                var changeLog = new SqlChangeLog(new global::Shared.Storage.Timelines.ChangeLog(changeLogKey, null, null, null, 0), 0);
                return await this.coreDocumentDatabase.CreateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Records the name of the database the target was migrated from.
        /// </summary>
        public Task SetSourceDatabaseAsync(IDatabaseTransaction transaction, string databaseName, CancellationToken cancellationToken)
        {
            var sourceDatabase = new StringPair();
            sourceDatabase.FirstValue = "SourceDatabase";
            sourceDatabase.SecondValue = databaseName;

            return coreDocumentDatabase.CreateAsync<StringPair>(transaction, sourceDatabase, cancellationToken);
        }

        /// <summary>
        /// Gets change log.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="changeLogKey">Change log key.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that gets change log.</returns>
        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetChangeLogAsync"))
            {
                var changeLogs = await this.coreDocumentDatabase.GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithIds(changeLogKey), cancellationToken).ConfigureAwait(false);
                // Returns null when no change log has this key. Throws if the query yields more
                // than one, since ids are expected to be unique.
                return changeLogs.SingleOrDefault();
            }
        }

        /// <summary>
        /// Updates change log.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="changeLog">Change log.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that updates change log.</returns>
        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            // Returns the change log as stored after the update, which may differ from the
            // argument passed in.
            using (Profiler.Task("UpdateChangeLogAsync"))
            {
                return await this.coreDocumentDatabase.UpdateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates Environment document with given values.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="environmentId">Environment id.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that creates Environment document.</returns>
        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            // Timing ends when the create task is handed back, not when it finishes.
            using (Profiler.Task("CreateEnvironmentDocumentAsync"))
            {
                // The environment document carries only its id. No other fields are set.
                var environment = new StringPair();
                environment.FirstValue = environmentId;

                return coreDocumentDatabase.CreateAsync<StringPair>(transaction, environment, cancellationToken);
            }
        }

        /// <summary>
        /// Creates ViewTimeline document with given values.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="sourceTimeline">Source timeline.</param>
        /// <param name="timelineKey">Timeline key (of its change log).</param>
        /// <param name="migrationInfo">Migration info.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that creates ViewTimeline document.</returns>
        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            string viewTimelineKey;
            string sourceAddress;
            string schemaName;
            Dictionary<string, object> properties;

            // When the plug-in values can't be taken over, this completes with null and writes no
            // document. Callers must check for null before using the result.
            if (!TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo, out viewTimelineKey, out sourceAddress, out schemaName, out properties))
            {
                return Task.FromResult<ViewTimeline>(null);
            }

            // The stopwatch is disposed as soon as the task is returned, not when the write
            // completes. The measured time covers building the document and starting the call.
            using (Profiler.Task("CreateViewTimelineAsync"))
            {
                var viewTimeline = new ViewTimeline();
                viewTimeline.TimelineKey = viewTimelineKey;
                viewTimeline.SchemaName = schemaName;
                viewTimeline.BaseSchemaName = sourceTimeline.BaseSchemaName;
                viewTimeline.DisplayName = sourceTimeline.DisplayName;
                viewTimeline.DisplayOrder = sourceTimeline.DisplayOrder;
                viewTimeline.SourceType = sourceTimeline.SourceTypeName;
                viewTimeline.SourceAddress = sourceAddress;
                viewTimeline.UpdateInterval = sourceTimeline.UpdateInterval;
                viewTimeline.Properties = properties;

                return coreDocumentDatabase.CreateAsync<ViewTimeline>(transaction, viewTimeline, cancellationToken);
            }
        }

        /// <summary>
        /// Creates ContentRow.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="changeLogKey">Change log key.</param>
        /// <param name="contentId">Content id.</param>
        /// <param name="content">Content.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that creates ContentRow.</returns>
        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (Profiler.Task("CreateContentRowAsync"))
            {
                // Each change log key has its own content table, so rows for different logs never
                // share a table.
                var contentTable = this.coreTimelineDatabaseProvider.GetContentTable(changeLogKey);
        
                // Inserts exactly one row holding the id and the raw bytes. A content id that
                // already exists in this table makes the insert fail inside the transaction.
                return transaction.InsertRowsAsync(contentTable,
                    new[]
                    {
                        new DbRow(contentId, content)
                    }, cancellationToken);
            }
        }

        /// <summary>
        /// Creates ChangeRow.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="changeLogkey">Change log key.</param>
        /// <param name="lastSequence">Last sequence.</param>
        /// <param name="contentId">Content id.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that creates ChangeRow.</returns>
        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogkey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("CreateChangeRowAsync"))
            {
                // The table name depends on the change log key, so it is spliced into the text;
                // sequence and content id stay parameters.
                var commandText = $"INSERT INTO `{SqlTimelineDatabaseProvider.GetChangeTableName(changeLogkey)}` (`sequence`, `content_id`) VALUES (@sequence, @contentId)";

                // The content_id written here should name a row created by CreateContentRowAsync
                // for the same change log key. Otherwise the change points at no content.
                return transaction.ExecuteNonQueryAsync(commandText,
                    new[]
                    {
                        DbQueryParameter.Create("sequence", lastSequence),
                        DbQueryParameter.Create("contentId", contentId)
                    }, cancellationToken);
            }
        }

        /// <summary>
        /// Sets sequence.
        /// </summary>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="name">Sequence name.</param>
        /// <param name="value">Sequence value.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that sets sequence.</returns>
        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            // INSERT OR REPLACE writes the row whether or not a counter with this name already
            // exists, so the stored value ends up equal to value either way, even if lower than
            // before. This method is not timed, unlike the others.
            var commandText =
                "INSERT OR REPLACE INTO [Sequences]([name], [value]) VALUES(@name, @value)";

            var affectedRowCount = await transaction.ExecuteNonQueryAsync(commandText,
                new[] { DbQueryParameter.Create("name", name), DbQueryParameter.Create("value", value) },
                cancellationToken).ConfigureAwait(false);

            // A zero row count is handled by issuing a plain UPDATE for the same name and value.
            // If that also touches no row, the counter is left unset and no error is raised.
            if (affectedRowCount == 0)
            {
                await transaction.ExecuteNonQueryAsync("UPDATE [Sequences] SET [value] = @value WHERE [name] = @name",
                    new[] { DbQueryParameter.Create("name", name), DbQueryParameter.Create("value", value) },
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
