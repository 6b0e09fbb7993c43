using System;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// Where plug-ins register, under the type name, what the client needs to add, show and search their sources.
    /// </summary>
    public interface ISourceTypeRegistry
    {
        void RegisterLoader(string typeName, IDayViewLoader loader);

        /// <summary>
        /// Registers the factory of the page (a wizard model) that adds or edits a source of the type.
        /// </summary>
        void RegisterWizardFactory(string typeName, Func<object> createWizard);

        void RegisterSourceType(SourceType sourceType);

        void RegisterActivityFetcher(string typeName, IActivityFetcher activityFetcher);
    }
}
