using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
	[Plugin]
	public class PluginRegistrator
	{
		public PluginRegistrator(IServiceRegistry serviceRegistry)
		{
			// A single retriever instance is registered and reused for every lookup.
			serviceRegistry.RegisterInstance<IDocumentRetreiver>(new RobotStructuralAnalysisRetriever());
		}
	}
}
