using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// The client's settings: one "Settings" document holding every key and value, replaced on each save.
    /// </summary>
    public class SettingsDatabase
    {
        private const string DocumentId = "Settings";
        private readonly DocumentDatabase _documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // The fixed id and disabled sequence keep all settings in a single document.
            _documentDatabase.Configure(DocumentConfiguration.Create<Dictionary<string, object>>()
                .SetDocumentType("Settings")
                .DisableSequence()
                .SetId(s => DocumentId, false));
        }

        /// <summary>
        /// Deleting and then creating replaces the whole document, so keys absent from settings are
        /// dropped.
        /// </summary>
        public async Task Save(DynamicSettings settings, CancellationToken cancellationToken)
        {
            await _documentDatabase.DeleteAsync<Dictionary<string, object>>(DocumentQuery.All.WithIds(DocumentId), cancellationToken).ConfigureAwait(false);
            await _documentDatabase.CreateAsync(settings.ToDictionary(x => x.Key, x => x.Value), cancellationToken).ConfigureAwait(false);
        }
    }
}
