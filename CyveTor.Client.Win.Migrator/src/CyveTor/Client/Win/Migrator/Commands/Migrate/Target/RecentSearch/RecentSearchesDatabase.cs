using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// The recent searches of the timesheets, one "RecentSearches" document.
    /// </summary>
    public class RecentSearchesDatabase
    {
        /// <summary>
        /// The id is fixed, so at most one recent-searches document is kept.
        /// </summary>
        private const string DocumentId = "RecentSearches";
        private readonly DocumentDatabase documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The id ignores the document and sequences are off, so every save lands on the same
            // id.
            documentDatabase.Configure(DocumentConfiguration.Create<SourceRecentSearches>()
                .SetDocumentType("RecentSearches")
                .DisableSequence()
                .SetId(x => DocumentId, false));
        }

        public async Task Save(SourceRecentSearches recentSearches, CancellationToken cancellationToken)
        {
            // The old document is deleted before the new one is created, so saving replaces
            // instead of adding. A cancellation between the two steps leaves no document.
            await documentDatabase.DeleteAsync<SourceRecentSearches>(DocumentQuery.All.WithIds(DocumentId), cancellationToken).ConfigureAwait(false);
            await documentDatabase.CreateAsync(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }
}
