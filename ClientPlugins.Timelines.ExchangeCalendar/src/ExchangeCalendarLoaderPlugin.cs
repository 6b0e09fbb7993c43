/*
 * Registers the Exchange calendar timeline with the host, all in the constructor. It registers a
 * timeline type, a factory for ExchangeCalendarTimeline, an entity factory for
 * SingleGroupActivity, a day-view loader, a wizard factory, a source type with help topic, icon
 * and description, and an activity fetcher. Every registration is keyed by the same
 * TimelineTypeName string, which ties the pieces together under one name. Display texts are passed
 * as delegates that call the translator, so the text is looked up each time a delegate runs.
 */
using System;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Plugins.Activities;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        /// <summary>
        /// Resource key used by both the timeline type's and the source type's display-name
        /// delegates.
        /// </summary>
        private const string PluginNameKey = "CyveTor.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, 
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, 
            IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            this.translator = translator;

            var timelineType = new TimelineType(pluginContext, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, 
                () => this.translator.Translate(PluginNameKey), true);

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // Each call builds a new timeline bound to the timelineType registered above. Its
            // default display name comes from translating ExchangeCalendarName with the timeline's
            // DisplayName as the argument.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, timelineType.GenericTypeName,
                    x => translator.Translate("ExchangeCalendarName", x.DisplayName)));

            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity(null));

            // The loader here and the activity fetcher further down are each built once, and those
            // same instances are registered. The wizard factory, by contrast, asks the service
            // locator again on every call.
            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, dayViewLoader);

            sourceTypeRegistry.RegisterWizardFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, 
                () => serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>());

            var sourceType = new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => this.translator.Translate(PluginNameKey))
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon(new SourceTypeIcon("ExchangeCalendarTimelines.ico", this.GetType().Assembly))
                .WithDescription(() => translator.Translate("AddTimelineViewDescription"));
            sourceTypeRegistry.RegisterSourceType(sourceType);

            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }
    }
}
