using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The application's settings, merged from its sources: the default source first, then the
    /// added sources in the order they were added, a later source overriding an earlier one key by
    /// key. Reading it directly reads the current settings; GetSnapshot keeps them as they are now.
    /// </summary>
    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        private readonly IGlobalAppSettingsUpdaterLock updaterLock;
        private readonly List<IDynamicSettingsSource> sources = new List<IDynamicSettingsSource>();
        private readonly object sync = new object();
        private IDynamicSettingsSource defaultSource;

        /// <summary>
        /// Settings whose updates take no lock shared with other processes.
        /// </summary>
        public GlobalAppSettings()
            : this(null)
        {
        }

        public GlobalAppSettings(IGlobalAppSettingsUpdaterLock updaterLock)
        {
            this.updaterLock = updaterLock;
        }

        public string TimelineDataPath => GetSnapshot().TimelineDataPath;

        public void SetDefaultSource(IDynamicSettingsSource source)
        {
            lock (sync)
                defaultSource = source;
        }

        public void AddSource(IDynamicSettingsSource source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            lock (sync)
                sources.Add(source);
        }

        public T Get<T>(string key)
        {
            return GetSnapshot().Get<T>(key);
        }

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            var merged = new Dictionary<string, object>(StringComparer.Ordinal);
            foreach (var source in GetSources())
            {
                var settings = source.Settings;
                if (settings == null)
                    continue;
                foreach (var pair in settings)
                    merged[pair.Key] = pair.Value;
            }
            return new GlobalAppSettingsSnapshot(merged);
        }

        /// <summary>
        /// Waits for the updater lock, when there is one, and holds it until the updater is disposed.
        /// </summary>
        public async Task<IGlobalAppSettingsUpdater> CreateUpdaterAsync(CancellationToken cancellationToken)
        {
            var lockHandle = updaterLock == null
                ? null
                : await updaterLock.AcquireAsync(cancellationToken).ConfigureAwait(false);
            return new GlobalAppSettingsUpdater(this, lockHandle);
        }

        /// <summary>
        /// The source that takes written settings: the last added one that can be updated.
        /// </summary>
        internal IDynamicSettingsSource GetUpdatableSource()
        {
            return GetSources().LastOrDefault(x => x is IDynamicSettingsSourceUpdater);
        }

        private IDynamicSettingsSource[] GetSources()
        {
            lock (sync)
            {
                var all = new List<IDynamicSettingsSource>();
                if (defaultSource != null)
                    all.Add(defaultSource);
                all.AddRange(sources);
                return all.ToArray();
            }
        }
    }
}
