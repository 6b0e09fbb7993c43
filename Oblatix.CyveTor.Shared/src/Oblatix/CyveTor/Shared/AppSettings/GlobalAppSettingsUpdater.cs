using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Collects the values set on it and writes them, on SaveAsync, over the current settings of
    /// the updatable source. Disposing it releases the updater lock.
    /// </summary>
    internal class GlobalAppSettingsUpdater : IGlobalAppSettingsUpdater
    {
        private readonly GlobalAppSettings globalAppSettings;
        private readonly List<KeyValuePair<string, object>> changes = new List<KeyValuePair<string, object>>();
        private IDisposable lockHandle;

        public GlobalAppSettingsUpdater(GlobalAppSettings globalAppSettings, IDisposable lockHandle)
        {
            this.globalAppSettings = globalAppSettings;
            this.lockHandle = lockHandle;
        }

        public void SetValue(string key, object value)
        {
            // Changes keep their order, so when a key is set twice the later value wins at save.
            changes.Add(new KeyValuePair<string, object>(key, value));
        }

        public async Task SaveAsync(CancellationToken cancellationToken)
        {
            var source = globalAppSettings.GetUpdatableSource();
            if (source == null)
                throw new InvalidOperationException("No settings source takes updates.");

            // The current settings are read at save time, so the changes are laid over the
            // source's latest content.
            var settings = source.Settings ?? new DynamicSettings();
            foreach (var change in changes)
                settings = settings.With(change.Key, change.Value);

            await ((IDynamicSettingsSourceUpdater)source).UpdateAsync(settings, cancellationToken).ConfigureAwait(false);
            // Cleared only after the write completes; a failed save keeps the changes.
            changes.Clear();
        }

        /// <summary>
        /// Safe to call more than once; the lock is released only the first time.
        /// </summary>
        public void Dispose()
        {
            lockHandle?.Dispose();
            lockHandle = null;
        }
    }
}
