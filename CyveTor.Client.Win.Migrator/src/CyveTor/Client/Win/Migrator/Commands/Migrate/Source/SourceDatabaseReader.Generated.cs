/*
 * Yields each row of the FreshBooksDailyTimeEntryPerProjectDocument table as a deserialized
 * document. Because the method is an iterator, nothing runs until enumeration starts, and the
 * connection and row enumerator stay open until the caller finishes or disposes the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Database;
using Shared.Storage;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
public partial class SourceDatabaseReader
{
public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetAllFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
{
using (CommandFactory.Create(StringTable.das(2320), null))
{
cancellationToken.ThrowIfCancellationRequested();
string sql = "SELECT * FROM FreshBooksDailyTimeEntryPerProjectDocument";
using (var connection = OpenConnection(cancellationToken))
using (var rowEnumerator = connection.Query(sql).GetEnumerator())
while (rowEnumerator.MoveNext())
{
object[] row = rowEnumerator.Current;
// Column 0 carries the JSON body; two more columns, at indexes taken from ResourceTables, are then
// passed as strings with the document to the holder calls before it is yielded.
var document = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(Convert.ToString(row[0], null), JsonSettingsProvider.GetSettings());
SelfReferenceHolder088.hcg(document, Convert.ToString(row[ResourceTables.GetInt(4)], null));
SelfReferenceHolder089.hci(document, Convert.ToString(row[ResourceTables.GetInt(3)], null));
yield return document;
}
}
}
}
}
