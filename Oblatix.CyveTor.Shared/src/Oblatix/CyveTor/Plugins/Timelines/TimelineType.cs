using System;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Plugins.Timelines
{
    /// <summary>
    /// A kind of timeline a plug-in offers, registered under its type name.
    /// </summary>
    public class TimelineType
    {
        private readonly Func<string> getDisplayName;

        public TimelineType(PluginContext pluginContext, string name, Func<string> getDisplayName, bool isExternalSource = false)
        {
            PluginName = pluginContext.Name;
            Name = name;
            this.getDisplayName = getDisplayName;
            IsExternalSource = isExternalSource;
        }

        public string PluginName { get; }

        public string Name { get; }

        /// <summary>
        /// The last part of the type name, e.g. "ExchangeCalendar" for "CyveTor/ExchangeCalendar".
        /// </summary>
        public string GenericTypeName => Name.Substring(Name.LastIndexOf('/') + 1);

        public string DisplayName => getDisplayName();

        public bool IsExternalSource { get; }
    }
}
