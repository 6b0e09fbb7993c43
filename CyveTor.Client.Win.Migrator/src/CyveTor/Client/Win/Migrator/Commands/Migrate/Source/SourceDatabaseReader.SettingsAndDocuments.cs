/*
 * Reads migration source data from a SQL Server Compact database. There are three kinds of reads:
 * JSON values from the Settings table turned into typed objects, record and document tables
 * returned one row at a time, and one named integer from the Sequence table. Each public method
 * opens its own connection through OpenConnection, checks cancellation once and runs one query
 * inside a log scope. The connection is disposed when its using block ends. The row-returning
 * methods are iterators, so their query only runs when the caller starts enumerating, and the
 * connection stays open until enumeration ends or the enumerator is disposed.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Shared.Logging;
using Newtonsoft.Json;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using Oblatix.CyveTor.Shared.Database;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns null when the scalar query yields null. It also returns null when the stored
        /// JSON is the literal null, because the deserializer then produces no object.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                // Declared outside the connection block so the connection is closed before the
                // JSON is parsed; parsing needs only the string.
                string? value = null;
                using (var connection = OpenConnection(cancellationToken))
                {
                    // Cancellation is checked only here, after the connection opens; once the
                    // query starts, the token is not consulted again.
                    cancellationToken.ThrowIfCancellationRequested();

                    value = connection.ExecuteScalar<string>(
                      "SELECT Value " +
                      "FROM Settings " +
                      @"WHERE Name = 'timetracker.tags.last_pomodoro_tag_state'"
                    );
                }

                // Uses the shared JsonSettingsProvider settings, so these objects are read with
                // the same serializer configuration as other JSON in this program.
                return value != null
                  ? JsonConvert.DeserializeObject<SourceLastPomodoroTag>(value, JsonSettingsProvider.GetSettings())
                  : null;
            }
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag, only with a different setting name and target type.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                string? value = null;
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    value = connection.ExecuteScalar<string>(
                      "SELECT Value " +
                      "FROM Settings " +
                      @"WHERE Name = 'timesheets.client.recentSearches'"
                    );
                }

                return value != null
                  ? JsonConvert.DeserializeObject<SourceRecentSearches>(value, JsonSettingsProvider.GetSettings())
                  : null;
            }
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag. A missing or null value gives null rather than
        /// default settings.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                string? value = null;
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    value = connection.ExecuteScalar<string>(
                      "SELECT Value " +
                      "FROM Settings " +
                      @"WHERE Name = 'timesheets.client.quickBooksExportSettings'"
                    );
                }

                return value != null
                  ? JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(value, JsonSettingsProvider.GetSettings())
                  : null;
            }
        }

        /// <summary>
        /// Because this is an iterator, none of the body runs at the call itself. The log scope,
        /// connection and query start on the first MoveNext, and an early cancellation surfaces
        /// there too.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Rows are read by position, so the order of columns in this SELECT must match
                    // the indexes below. Reordering one without the other breaks the casts.
                    foreach (var row in connection.Query(@"SELECT Guid, RevisionNumber, RevisionDate, DataSize, DataCompressed FROM TagSourceInstanceDocuments"))
                    {
                        // These are unboxing casts, which need the stored type exactly. For
                        // example, an int column read as (long) throws InvalidCastException rather
                        // than widening. A null in any of these columns also fails the cast.
                        var guid = (Guid)row[0];
                        var revisionNumber = (long)row[1];
                        var revisionDate = (DateTime)row[2];
                        var dataSize = (long)row[3];
                        var dataCompressed = (byte[])row[4];

                        // Each row is yielded while the connection is still open. A consumer that
                        // stops early should dispose the enumerator, as foreach does, so the
                        // connection is closed.
                        yield return new SourceTagSourceInstanceDocument(guid, revisionNumber, revisionDate, dataSize, dataCompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as GetTagSourceInstanceDocuments, plus OwnerInstanceGuid at index 1. Every
        /// later index is therefore shifted by one.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Column order here fixes indexes 0 through 5 below.
                    foreach (var row in connection.Query(@"SELECT Guid, OwnerInstanceGuid, RevisionNumber, RevisionDate, DataSize, DataCompressed FROM TagSourceInstanceCacheDocuments"))
                    {
                        var guid = (Guid)row[0];
                        var ownerInstanceGuid = (Guid)row[1];
                        var revisionNumber = (long)row[2];
                        var revisionDate = (DateTime)row[3];
                        var dataSize = (long)row[4];
                        var dataCompressed = (byte[])row[5];

                        yield return new SourceTagSourceInstanceCacheDocument(guid, ownerInstanceGuid, revisionNumber, revisionDate, dataSize, dataCompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Streams Server rows. Only the user and password columns are read as possibly null.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var row in connection.Query(@"SELECT Id, ServerName, ServerUrl, ServerUser, ServerPassword FROM Server"))
                    {
                        var id = (int)row[0];
                        var serverName = (string)row[1];
                        var serverUrl = (string)row[2];
                        // The nullable string casts mark which columns may be empty. Id, name and
                        // URL are expected to hold values.
                        var serverUser = (string?)row[3];
                        var serverPassword = (string?)row[4];

                        yield return new SourceServer(id, serverName, serverUrl, serverUser, serverPassword);
                    }
                }
            }
        }

        /// <summary>
        /// Streams ServerDocuments. HashKey may be null, but InsertServerDate and the revision
        /// columns are unboxed as non-null values.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Seven columns, read by index 0 through 6 in this order.
                    foreach (var row in connection.Query(@"SELECT Guid, HashKey, InsertServerDate, RevisionNumber, RevisionDate, DataSize, DataCompressed FROM ServerDocuments"))
                    {
                        var guid = (Guid)row[0];
                        // HashKey is the only nullable column in this row.
                        var hashKey = (string?)row[1];
                        var insertServerDate = (DateTime)row[2];
                        var revisionNumber = (long)row[3];
                        var revisionDate = (DateTime)row[4];
                        var dataSize = (long)row[5];
                        var dataCompressed = (byte[])row[6];

                        yield return new SourceServerDocument(guid, hashKey, insertServerDate, revisionNumber, revisionDate, dataSize, dataCompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Streams TimelineShare rows, including a raw Data string that is passed on as it is
        /// stored and not deserialized here.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Ten columns. The State integer is at index 8 and Data is last at index 9.
                    foreach (var row in connection.Query(@"SELECT Guid, SharedFromDate, SharedFromUserGuid, SharedToDate, SharedToUserGuid, InsertServerDate, UpdateServerDate, ConfirmServerDate, State, Data FROM TimelineShare"))
                    {
                        var guid = (Guid)row[0];
                        var sharedFromDate = (DateTime)row[1];
                        var sharedFromUserGuid = (Guid)row[2];
                        // SharedToDate and the update and confirm dates may be null.
                        // SharedFromDate, both user GUIDs and InsertServerDate are unboxed as
                        // non-null values.
                        var sharedToDate = (DateTime?)row[3];
                        var sharedToUserGuid = (Guid)row[4];
                        var insertServerDate = (DateTime)row[5];
                        var updateServerDate = (DateTime?)row[6];
                        var confirmServerDate = (DateTime?)row[7];
                        // State is kept as a plain int and handed to SourceTimelineShare
                        // unchanged.
                        var state = (int)row[8];
                        var data = (string?)row[9];

                        yield return new SourceTimelineShare(guid, sharedFromDate, sharedFromUserGuid, sharedToDate, sharedToUserGuid, insertServerDate, updateServerDate, confirmServerDate, state, data);
                    }
                }
            }
        }

        /// <summary>
        /// Same column layout and row handling as GetTagSourceInstanceDocuments, read from the
        /// FreshBooks per-project document table.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var row in connection.Query(@"SELECT Guid, RevisionNumber, RevisionDate, DataSize, DataCompressed FROM FreshBooksDailyTimeEntryPerProjectDocuments"))
                    {
                        var guid = (Guid)row[0];
                        var revisionNumber = (long)row[1];
                        var revisionDate = (DateTime)row[2];
                        var dataSize = (long)row[3];
                        var dataCompressed = (byte[])row[4];

                        yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument(guid, revisionNumber, revisionDate, dataSize, dataCompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the scalar query yields null. The sequence name is logged on entry.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using (_log.Enter("SequenceName: " + sequenceName))
            {
                int? result = null;
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The name is passed as the @Name parameter rather than joined into the SQL
                    // text. The CAST makes the database return an int, so the result can be read
                    // as int?.
                    result = connection.ExecuteScalar<int?>(
                      "SELECT CAST([Value] AS int) " +
                      "FROM Sequence " +
                      @"WHERE Name = @Name",
                      new KeyValuePair<string, object>("Name", sequenceName)
                    );
                }

                return result;
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; every method here does
        /// so with a using block. The log scope ends when this method returns, not when the
        /// connection closes.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using (_log.Enter())
            {
                // Checked before any connection is created, so a cancelled token avoids opening
                // the database at all.
                cancellationToken.ThrowIfCancellationRequested();

                // connectionString is a field of this partial class, and every read uses it, so
                // all methods read the same database.
                var connection = new SqlCeConnection(connectionString);
                connection.Open();

                return connection;
            }
        }
    }
}
