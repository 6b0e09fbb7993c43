/*
 * Keeps a server tag source document only when its stored account id equals the migration's source
 * database. It then replaces the document's settings with a new ServerTagSourceSettings built from
 * an empty string.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    public static class ServerTagsHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(
            SourceTagSourceInstanceDocument document,
            MigrationInfo migrationInfo)
        {
            var settings =
                (SourceServerTagSourceSettings)JsonConvert.DeserializeObject(
                    document.Settings,
                    typeof(SourceServerTagSourceSettings));

            if (migrationInfo.SourceDatabase != settings.AccountId)
            {
                // A mismatch returns null and leaves the input document untouched.
                return null;
            }

            // None of the source settings carry over to the target.
            var tagSourceSettings = new ServerTagSourceSettings(string.Empty);

            document.Settings = JsonConvert.SerializeObject(tagSourceSettings);

            return document;
        }
    }
}
