using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost
{
    /// <summary>
    /// Does the client's part for a tracker plug-in: loads the assembly, creates its [Plugin] class and asks the
    /// registered retrievers, in their call order, for the document of the given process and window title.
    /// Usage: PluginHost plugin.dll data-folder process-name window-title
    /// </summary>
    public static class Program
    {
        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            public string TimelineDataPath { get; set; }

            public T Get<T>(string key) => default(T);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: PluginHost plugin.dll data-folder process-name window-title");
                return 2;
            }
            var registry = new ServiceRegistry();
            var services = new object[]
            {
                registry,
                new Snapshot { TimelineDataPath = args[1] },
                new PluginContext { Name = Path.GetFileNameWithoutExtension(args[0]), CommonPluginDataPath = args[1], LocalPluginDataPath = args[1] },
            };
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes().Single(t => t.GetCustomAttribute<PluginAttribute>() != null);
            var constructor = pluginType.GetConstructors().Single();
            var plugin = constructor.Invoke(constructor.GetParameters()
                .Select(p => services.First(p.ParameterType.IsInstanceOfType)).ToArray());

            var application = new ApplicationInfo { ProcessName = args[2], WindowTitle = args[3] };
            var document = registry.GetAll<IDocumentRetreiver>()
                .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
                .Select(r => r.GetDocument(application))
                .FirstOrDefault(d => d != null);
            (plugin as IDisposable)?.Dispose();
            Console.WriteLine(document == null
                ? "no document"
                : $"document: {document.DocumentIdentifier}\ndescription: {document.Description}\ntype: {document.DocumentType}");
            return 0;
        }
    }
}
