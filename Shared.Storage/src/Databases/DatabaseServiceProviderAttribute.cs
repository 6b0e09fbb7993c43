using System;
using System.Linq;
using System.Reflection;
using Autofac;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// Marks an IDatabaseServiceProvider with the database engine and the database kind it serves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseServiceProviderAttribute : Attribute
    {
        public string Engine { get; }

        public string Kind { get; }

        public DatabaseServiceProviderAttribute(string engine, string kind)
        {
            Engine = engine;
            Kind = kind;
        }

        /// <summary>
        /// Has every provider of the assembly marked for the engine register its services.
        /// </summary>
        public static void RegisterServices(ContainerBuilder builder, Assembly assembly, string engine)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(IDatabaseServiceProvider).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var attribute = type.GetCustomAttribute<DatabaseServiceProviderAttribute>();
                if (attribute != null && string.Equals(attribute.Engine, engine, StringComparison.OrdinalIgnoreCase))
                    ((IDatabaseServiceProvider)Activator.CreateInstance(type)).RegisterServices(builder);
            }
        }
    }
}
