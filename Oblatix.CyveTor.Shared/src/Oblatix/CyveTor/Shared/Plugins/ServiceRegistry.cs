using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>
    /// Keeps the instances the plug-ins register, in the order they were registered. An instance registered by its
    /// type alone is built by the host's builder when it is first asked for, then kept.
    /// </summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<Type, Lazy<object>>> instances = new List<KeyValuePair<Type, Lazy<object>>>();
        private readonly Func<Type, object> build;

        public ServiceRegistry(Func<Type, object> build = null)
        {
            this.build = build;
        }

        public void RegisterInstance<T>(T instance) where T : class
        {
            instances.Add(new KeyValuePair<Type, Lazy<object>>(typeof(T), new Lazy<object>(() => instance)));
        }

        public void RegisterInstance<T>() where T : class
        {
            instances.Add(new KeyValuePair<Type, Lazy<object>>(typeof(T), new Lazy<object>(() => build(typeof(T)))));
        }

        public IEnumerable<T> GetAll<T>()
        {
            return instances.Where(x => x.Key == typeof(T)).Select(x => (T)x.Value.Value);
        }
    }
}
