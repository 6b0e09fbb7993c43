using Oblatix.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD
{
    [Plugin]
    public class PluginRegistrator
    {
        /// <summary>
        /// Registers one shared retriever instance with the host at plug-in load.
        /// </summary>
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AutoCADRetriever());
        }
    }
}
