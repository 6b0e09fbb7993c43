/*
 * Turns a FreshBooks tag source document into the target settings shape. It deserializes the
 * document's settings JSON into the source settings type. It reads the per-project daily time
 * entry records from the source database. It then copies every setting into a
 * FreshBooksTagSourceSettings, rebuilds the document list from those records, and serializes the
 * result back into the same document. The records come from the database read alone: nothing in
 * this document's settings selects or filters them.
 */
using System;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public static class FreshBooksHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(
            SourceTagSourceInstanceDocument document,
            SourceDatabaseReader sourceDatabaseReader,
            CancellationToken cancellationToken)
        {
            // If the JSON is the literal null, the deserialized value is null and the first
            // property read below throws.
            var settings =
                (SourceFreshBooksTagSourceSettings)JsonConvert.DeserializeObject(
                    document.Settings,
                    typeof(SourceFreshBooksTagSourceSettings));

            var dailyTimeEntryPerProject =
                sourceDatabaseReader.GetFreshbooksTimeEntryPerProject(cancellationToken);

            // Every field except Documents is copied unchanged from the source settings. Documents
            // is rebuilt from the database records, one entry per record, keeping its owned ids.
            // Its index is rebuilt with CreateIndex from the record's parsed project id and date.
            // For example, project 7 on a given day becomes "<formatted date>-Project-7".
            var freshBooksTagSourceSettings =
                new FreshBooksTagSourceSettings()
                {
                    FreshBooksOAuthCredentials = settings.FreshBooksOAuthCredentials,
                    ProjectModelItems = settings.ProjectModelItems,
                    LastWorkUpdateFrom = settings.LastWorkUpdateFrom,
                    LastWorkUpdateTo = settings.LastWorkUpdateTo,
                    EnableRounding = settings.EnableRounding,
                    NeverRoundToZero = settings.NeverRoundToZero,
                    RoundingPrecisionInMinutes = settings.RoundingPrecisionInMinutes,
                    RoundingOption = settings.RoundingOption,
                    GroupByOption = settings.GroupByOption,
                    Documents = dailyTimeEntryPerProject.Select(x =>
                        new FreshBooksDailyTimeEntryPerProjectDocument()
                        {
                            PluginOwnedTimeEntryIds = x.PluginOwnedTimeEntryIds,
                            Index = FreshBooksDailyTimeEntryPerProjectDocument.CreateIndex(x.GetProjectId().ToString(), x.GetDate())
                        }).ToArray()
                };

            // The input document itself is changed and then returned, so the caller's instance
            // holds the new settings too.
            document.Settings = JsonConvert.SerializeObject(freshBooksTagSourceSettings);

            return document;
        }
    }
}
