/*
 * Reads three SQL Server CE tables that hold one JSON text per row and turns each row into a typed
 * source object. Each method checks the token, then opens a scope from CommandFactory.Create and a
 * connection from OpenConnection, and yields objects lazily. Because of this, the connection stays
 * open until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using Oblatix.CyveTor.Shared;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> ReadTimeSheets(CancellationToken cancellationToken)
        {
            // Cancellation is checked only once, before the connection opens. After that, rows
            // keep streaming unless OpenConnection or the caller reacts to the token.
            cancellationToken.ThrowIfCancellationRequested();
            // As an iterator, none of this runs until the first MoveNext. Disposing the enumerator
            // early disposes the connection first and then the command scope.
            using (CommandFactory.Create("ReadTimeSheets", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                string query = "SELECT Serialized FROM [Timesheet]";

                foreach (object[] values in connection.Query(query))
                {
                    // Each row is parsed only when the caller asks for it, so a malformed JSON row
                    // throws partway through enumeration, after earlier rows were already
                    // returned.
                    yield return JsonConvert.DeserializeObject<SourceTimeSheet>((string)values[0], JsonSettingsProvider.GetSettings());
                }
            }
        }

        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (CommandFactory.Create("ReadTagShortcuts", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                string query = "SELECT Serialized FROM [TagShortcut]";

                foreach (object[] values in connection.Query(query))
                {
                    yield return JsonConvert.DeserializeObject<SourceTagShortcut>((string)values[0], JsonSettingsProvider.GetSettings());
                }
            }
        }
		
		/// <summary>
		/// Unlike the other two readers, this one reads the Tag table and returns documents that
		/// carry both the parsed object and its JSON source.
		/// </summary>
		public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceDocuments(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (CommandFactory.Create("ReadTagSourceDocuments", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                string query = "SELECT Serialized FROM [Tag]";

                foreach (object[] values in connection.Query(query))
                {
                    // The JSON text is read from column 0, goes through the shared serializer
                    // settings and is kept as the document's Serialized text.
                    SourceTagSourceInstanceDocument document = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>((string)values[0], JsonSettingsProvider.GetSettings());
                    // Storing the raw text keeps any JSON properties the type does not bind
                    // available through Serialized.
                    document.Serialized = (string)values[0];
                    yield return document;
                }
            }
        }
    }
}
