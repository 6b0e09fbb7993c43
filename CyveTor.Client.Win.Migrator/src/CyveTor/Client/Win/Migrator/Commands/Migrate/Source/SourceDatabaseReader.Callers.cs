using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The readers under the names their callers use (statistics, tag sources, FreshBooks, start-up steps).
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Each of these methods only renames its Get counterpart and returns exactly what that
        /// method returns, so any laziness and any exceptions come from that method.
        /// </summary>
        public IEnumerable<SourceTimeline> ReadTimelines(CancellationToken cancellationToken)
        {
            return GetTimelines(cancellationToken);
        }

        public IEnumerable<SourceFolder> ReadFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            return GetFolders(folderIds, cancellationToken);
        }

        public IEnumerable<SourceGroup> ReadGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            return GetGroups(groupIds, cancellationToken);
        }

        public IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            return GetTagSourceInstanceDocuments(cancellationToken);
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument> ReadTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            return GetTagSourceInstanceCacheDocuments(cancellationToken);
        }

        /// <summary>
        /// The "Freshbooks" spelling is the name callers use; the method forwards to
        /// GetFreshBooksDailyTimeEntryPerProjectDocuments.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshbooksTimeEntryPerProject(CancellationToken cancellationToken)
        {
            return GetFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken);
        }

        public SourceDatabaseSettings GetSourceDatabaseSettings(CancellationToken cancellationToken)
        {
            return GetDatabaseSettings(cancellationToken);
        }

        /// <summary>
        /// The named sequence's value is reported as the migrated-settings count, and a null from
        /// the sequence read is passed through.
        /// </summary>
        public int? GetMigratedSettingsCount(string sequenceName, CancellationToken cancellationToken)
        {
            return GetSequenceValue(sequenceName, cancellationToken);
        }
    }
}
