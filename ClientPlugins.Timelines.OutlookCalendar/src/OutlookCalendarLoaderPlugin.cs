/*
 * Wires the Outlook calendar source into the host when the plugin is constructed, pairing one
 * timeline factory, entity factory, loader, wizard factory, source type and activity fetcher under
 * the same key. The loader and fetcher are each built once and shared by every later use, while
 * the timeline and entity factories create a fresh object per call. Display names are passed as
 * lambdas over the stored translator, so text is looked up whenever the host asks rather than
 * fixed here.
 */
using System;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Registers the Outlook calendar timeline, its loader, settings view, source information and
    /// activity fetcher with the host under a single type name.
    /// </summary>
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator _translator;

        /// <summary>
        /// One key serves as the timeline type name, the source type name and its description.
        /// </summary>
        private const string TranslationNameKey = "CyveTor.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// The source type and timeline type share one string, and every registration below is
        /// keyed by SourceTypeName.
        /// </summary>
        public const string SourceTypeName = "CyveTor/OutlookCalendar";

        /// <summary>
        /// Equal to SourceTypeName; the registrations below use SourceTypeName rather than this
        /// constant.
        /// </summary>
        public const string TimelineTypeName = "CyveTor/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            _translator = translator;

            // Built once, so every day-view load for this source goes through this single
            // instance.
            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            // Each call returns a new timeline whose default display name is its own DisplayName
            // run through the translator.
            timelineTypeRegistry.RegisterTimelineFactory(SourceTypeName, () => new OutlookCalendarTimeline(
                new TimelineType(
                    pluginContext,
                    SourceTypeName,
                    () => _translator.Translate(TranslationNameKey)),
                    SourceTypeName,
                    "OutlookCalendarTimeline",
                    timeline => _translator.Translate(timeline.DisplayName)));

            // Each timeline entity is a SingleGroupActivity, matching the importer's assignment of
            // exactly one group per activity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(
                SourceTypeName,
                () => new SingleGroupActivity(null));

            sourceTypeRegistry.RegisterLoader(
                SourceTypeName,
                dayViewLoader);

            // The method group is passed, so the service locator is asked for a view model each
            // time a wizard is opened.
            sourceTypeRegistry.RegisterWizardFactory(
                SourceTypeName,
                serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

            // The description reuses the name key, through the constructor parameter rather than
            // the field; both refer to the same translator.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                    SourceTypeName,
                    () => _translator.Translate(TranslationNameKey),
                    4)
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithCategory(StandardSourceCategories.Connectivity)
                    .WithDescription(() => translator.Translate(TranslationNameKey)));

            sourceTypeRegistry.RegisterActivityFetcher(
                SourceTypeName,
                objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
