using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// The QuickBooks export settings: one "QuickBooksSettings" document, replaced on each save.
    /// </summary>
    public class QuickBooksSettingsDatabase
    {
        private const string DocumentId = "QuickBooksSettings";
        private readonly DocumentDatabase _documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Every settings document gets the same id and none comes from the sequence, so Save
            // can find and replace it by that id.
            _documentDatabase.Configure(DocumentConfiguration.Create<QuickBooksSettings>()
                .SetDocumentType("QuickBooksSettings")
                .DisableSequence()
                .SetId(s => DocumentId, false));
        }

        public async Task Save(QuickBooksSettings settings, CancellationToken cancellationToken)
        {
            // Deleting first lets Save behave the same whether or not settings were saved before.
            await _documentDatabase.DeleteAsync<QuickBooksSettings>(DocumentQuery.All.WithIds(DocumentId), cancellationToken).ConfigureAwait(false);
            await _documentDatabase.CreateAsync(settings, cancellationToken).ConfigureAwait(false);
        }
    }
}
