/*
 * Wires the Google Calendar timeline source into the host when the plugin is constructed. The
 * constructor first registers the importer and a calendar service rooted at the plugin's local
 * data directory. It then registers the timeline type with its timeline and activity factories.
 * Last come a day-view loader, a wizard factory, the source type description and an activity
 * fetcher, all keyed by the same type name.
 */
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
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	/// <summary>
	/// Loads specific plugin components: all DataSources, Importers, Provider and so on
	/// </summary>
	[Plugin]
	public class GoogleCalendarLoaderPlugin
	{
		/// <summary>
		/// Both constants hold the same string, and every registration below keys on
		/// TimelineTypeName.
		/// </summary>
		public const string SourceTypeName = "CyveTor/GoogleCalendar";
		public const string TimelineTypeName = "CyveTor/GoogleCalendar";
		private const string NameTranslationKey = "CyveTor.Plugin.GoogleCalendar.Name";
		
		public GoogleCalendarLoaderPlugin(
			IServiceLocator serviceLocator,
			ITranslator translator,
			ITimelineTypeRegistry timelineTypeRegistry,
			ISourceTypeRegistry sourceTypeRegistry,
			IObjectBuilder objectBuilder,
			PluginContext pluginContext,
			IServiceRegistry serviceRegistry)
		{
			serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
			// The service is created directly with the plugin's local data path and then
			// registered, so this one instance is what the registry hands out.
			GoogleCalendarService googleCalendarService = new GoogleCalendarService(pluginContext.LocalPluginDataPath);
			serviceRegistry.RegisterInstance(googleCalendarService);

			var timelineType = new TimelineType(
				pluginContext,
				TimelineTypeName,
				() => translator.Translate(NameTranslationKey),
				true);
			// Each new timeline gets a fixed group type name and a key function that passes the
			// timeline key through PluginUtils.Md5.
			timelineTypeRegistry.RegisterTimelineFactory(
				TimelineTypeName,
				() => new GoogleCalendarTimeline(
					timelineType,
					TimelineTypeName,
					"CyveTorGoogleCalendarGroup",
					x => PluginUtils.Md5(x.TimelineKey)));
			timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

			var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

			sourceTypeRegistry.RegisterLoader(
				TimelineTypeName,
				dayViewLoader);
			// The method group is passed, so the locator is asked for a view model each time the
			// wizard factory is invoked, not once here.
			sourceTypeRegistry.RegisterWizardFactory(
				TimelineTypeName,
				serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
			sourceTypeRegistry.RegisterSourceType(new SourceType(
				TimelineTypeName,
				() => translator.Translate(NameTranslationKey))
				.WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
				.WithDescription(() => translator.Translate("CyveTor.Plugin.GoogleCalendar.DescriptionLong")));
			sourceTypeRegistry.RegisterActivityFetcher(
				TimelineTypeName,
				objectBuilder.Build<GoogleCalendarActivityFetcher>());
		}
	}
}
