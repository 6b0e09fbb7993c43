/*
 * Hosts a plug-in without the client by wiring its dependencies by hand. Main picks the mode from
 * the first argument and the argument count. The document mode feeds each constructor parameter
 * the first of three prepared objects it accepts. The calendar mode resolves through a small
 * locator that falls back to building types it does not hold.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost
{
    /// <summary>
    /// Does the client's part for a tracker plug-in: loads the assembly, creates its [Plugin] class and asks the
    /// registered retrievers, in their call order, for the document of the given process and window title.
    /// Usage: PluginHost plugin.dll data-folder process-name window-title
    /// For a calendar plug-in it registers the plug-in, creates a timeline of its type with the given settings, and
    /// prints the activities the registered fetcher returns for the days from first-day to last-day.
    /// Usage: PluginHost calendar plugin.dll data-folder first-day last-day [setting=value ...]
    /// A password setting is stored encrypted, as the client stores it: PluginHost encrypt password
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Hands back the key untouched, so any text the plug-in translates prints as its key, and
        /// the format arguments are ignored.
        /// </summary>
        private class Translator : ITranslator
        {
            public string Translate(string key, params object[] args) => key;
        }

        private class ServiceLocator : IServiceLocator
        {
            public object[] Services;
            public ServiceRegistry Registry;

            public T GetInstance<T>()
            {
                // Prepared objects in Services win over registry entries, and the first object of
                // a matching type is taken, so the order of the Services array decides between two
                // objects that both fit.
                var service = Services.FirstOrDefault(s => s is T) ?? Registry.GetAll<T>().FirstOrDefault();
                return service != null ? (T)service : (T)new ObjectBuilder(this).Build(typeof(T));
            }
        }

        private static int RunCalendar(string[] args)
        {
            var timelineTypes = new TimelineTypeRegistry();
            var sourceTypes = new SourceTypeRegistry();
            var locator = new ServiceLocator();
            // The registry is created before Services is filled; GetInstance reads Services first,
            // so nothing may resolve through the locator until the next statement has run.
            locator.Registry = new ServiceRegistry(new ObjectBuilder(locator).Build);
            locator.Services = new object[]
            {
                locator, new ObjectBuilder(locator), locator.Registry, timelineTypes, sourceTypes, new Translator(), new PasswordEncryptor(),
                new PluginContext { Name = Path.GetFileNameWithoutExtension(args[1]), CommonPluginDataPath = args[2], LocalPluginDataPath = args[2] },
            };
            var assembly = Assembly.LoadFrom(args[1]);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray(); // its views need WPF, which Mono lacks
            }
            // Building the [Plugin] class is what fills timelineTypes and sourceTypes, which the
            // lines below read; Single throws unless exactly one type carries the attribute.
            new ObjectBuilder(locator).Build(types.Single(t => t.GetCustomAttribute<PluginAttribute>() != null));

            // The plug-in must register exactly one source type; its name is passed for both
            // arguments of Create.
            var typeName = sourceTypes.SourceTypes.Single().Name;
            var timeline = timelineTypes.Create(typeName, typeName);
            // Arguments after last-day are settings. The split limit of 2 keeps any later '=' in
            // the value, so "password=a=b" sets password to "a=b", and an argument without '='
            // throws IndexOutOfRangeException.
            foreach (var setting in args.Skip(5).Select(a => a.Split(new[] { '=' }, 2)))
                timeline.SetPropertyValue(setting[0], setting[1]);
            var firstDay = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var lastDay = DateTime.ParseExact(args[4], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            foreach (var activity in sourceTypes.GetActivityFetcher(typeName).Enumerate(timeline, firstDay.ToCyveTorDate(), lastDay.ToCyveTorDate(), null, false))
                Console.WriteLine($"{activity.GetStartTime():yyyy-MM-dd HH:mm} - {activity.GetEndTime():HH:mm}  {activity.GetTitle()}  [{activity.GetGroup()?.GetLabel()}]");
            return 0;
        }

        public static int Main(string[] args)
        {
            // A calendar run with fewer than five arguments is not caught here; with exactly four,
            // it falls through to the document mode with "calendar" as the plug-in path.
            if (args.Length >= 5 && args[0] == "calendar")
                return RunCalendar(args);
            if (args.Length == 2 && args[0] == "encrypt")
            {
                Console.WriteLine(new PasswordEncryptor().Encrypt(args[1]));
                return 0;
            }
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: PluginHost plugin.dll data-folder process-name window-title\n" +
                    "       PluginHost calendar plugin.dll data-folder first-day last-day [setting=value ...]");
                return 2;
            }
            var registry = new ServiceRegistry();
            var settings = new GlobalAppSettings();
            settings.SetDefaultSource(new MemorySettingsSource(new DynamicSettings().With(nameof(settings.TimelineDataPath), args[1])));
            var services = new object[]
            {
                registry,
                settings,
                new PluginContext { Name = Path.GetFileNameWithoutExtension(args[0]), CommonPluginDataPath = args[1], LocalPluginDataPath = args[1] },
            };
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes().Single(t => t.GetCustomAttribute<PluginAttribute>() != null);
            var constructor = pluginType.GetConstructors().Single();
            // Each parameter takes the first service its type accepts; a parameter that none of
            // the three fits makes First throw InvalidOperationException.
            var plugin = constructor.Invoke(constructor.GetParameters()
                .Select(p => services.First(p.ParameterType.IsInstanceOfType)).ToArray());

            var application = new ApplicationInfo { ProcessName = args[2], WindowTitle = args[3] };
            // Retrievers run in ascending CallOrder, with an unattributed one counting as 0 and
            // ties keeping registry order; the lazy query stops at the first non-null document, so
            // later retrievers are never asked.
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
