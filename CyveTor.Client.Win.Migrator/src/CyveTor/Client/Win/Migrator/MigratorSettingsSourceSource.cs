/*
 * Holds app settings in memory and lets the dynamic-settings updater replace them with a new
 * snapshot.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator
{
    public class MigratorSettingsSourceSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(DynamicSettings settings) : base(settings)
        {
        }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            // The swap is synchronous, so the returned task has already completed.
            Settings = settings;
            return Task.FromResult(true);
        }
    }
}
