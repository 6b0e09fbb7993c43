using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// Keeps, by type name, the loaders, pages, source types and fetchers the plug-ins register.
    /// </summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        private readonly Dictionary<string, IDayViewLoader> loaders = new Dictionary<string, IDayViewLoader>();
        private readonly Dictionary<string, Func<object>> wizardFactories = new Dictionary<string, Func<object>>();
        private readonly Dictionary<string, SourceType> sourceTypes = new Dictionary<string, SourceType>();
        private readonly Dictionary<string, IActivityFetcher> activityFetchers = new Dictionary<string, IActivityFetcher>();

        /// <summary>
        /// Registering a name again replaces the earlier entry, here and in the other Register
        /// methods.
        /// </summary>
        public void RegisterLoader(string typeName, IDayViewLoader loader)
        {
            loaders[typeName] = loader;
        }

        public void RegisterWizardFactory(string typeName, Func<object> createWizard)
        {
            wizardFactories[typeName] = createWizard;
        }

        public void RegisterSourceType(SourceType sourceType)
        {
            // Source types are keyed by their Name.
            sourceTypes[sourceType.Name] = sourceType;
        }

        public void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher)
        {
            activityFetchers[typeName] = activityFetcher;
        }

        /// <summary>
        /// The getters throw KeyNotFoundException for a name that was never registered.
        /// </summary>
        public IDayViewLoader GetLoader(string typeName) => loaders[typeName];

        public Func<object> GetWizardFactory(string typeName) => wizardFactories[typeName];

        /// <summary>
        /// Dictionary order; the Order property is not applied here.
        /// </summary>
        public IEnumerable<SourceType> SourceTypes => sourceTypes.Values;

        public IActivityFetcher GetActivityFetcher(string typeName) => activityFetchers[typeName];
    }
}
