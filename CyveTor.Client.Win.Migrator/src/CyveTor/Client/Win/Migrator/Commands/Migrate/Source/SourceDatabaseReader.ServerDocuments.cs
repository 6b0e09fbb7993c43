/*
 * Reads two kinds of records from a SQL Server Compact source database as lazy sequences: server
 * documents stored as JSON text, and rows of a timeline-sharing table. Both methods use the same
 * pattern: check for cancellation, open a command scope and a connection, then yield one object
 * per row. Because they are iterators, nothing runs until enumeration starts, and the scope and
 * connection stay open until enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data.SqlServerCe;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private IEnumerable<SourceServerDocument> ReadServerDocuments(CancellationToken cancellationToken)
        {
            // As this is an iterator, the check runs on the first MoveNext, not when the method is
            // called.
            cancellationToken.ThrowIfCancellationRequested();
            var sql = @"
SELECT 1 FROM INFORMATION_SCHEMA.TABLES
WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='Document';
";
            using var commandScope = CommandFactory.Create(nameof(ReadServerDocuments), null);
            using var connection = OpenConnection(cancellationToken);
            // The probe finds the Document table; its rows are then read, each JSON text with its id.
            if (connection.ExecuteScalar<object>(sql) == null)
                yield break;
            // The column order matters: index 0 holds the JSON text and index 1 holds the id.
            foreach (var row in connection.Query("SELECT Serialized, Id FROM [Document]", Array.Empty<KeyValuePair<string, object>>()))
            {
                var document = JsonConvert.DeserializeObject<SourceServerDocument>(Convert.ToString(row[0]), JsonSettingsProvider.GetSettings());
                // The Id comes from the column after deserializing, so it replaces any Id found in
                // the JSON.
                document.Id = Convert.ToString(row[1]);
                yield return document;
            }
        }

        private IEnumerable<SourceTimelineShare> ReadLegacyServerTimelineShare(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var sql = @"SELECT Id, UserName, AccessType, ViewModelId, CreationTimeUtc FROM TimelineUserConnection";
            using var commandScope = CommandFactory.Create(nameof(ReadLegacyServerTimelineShare), null);
            using var connection = OpenConnection(cancellationToken);
            foreach (var row in connection.Query(sql, Array.Empty<KeyValuePair<string, object>>()))
            {
                yield return new SourceTimelineShare()
                {
                    Id = Convert.ToString(row[0]),
                    UserName = Convert.ToString(row[1]),
                    AccessType = Convert.ToString(row[2]),
                    TimelineId = Convert.ToString(row[3]),
                    CreationTimeUtc = Convert.ToDateTime(row[4], null)
                };
            }
        }
    }
}
