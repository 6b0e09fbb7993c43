using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>
    /// Keeps the instances the plug-ins register, in the order they were registered.
    /// </summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<System.Type, object>> instances = new List<KeyValuePair<System.Type, object>>();

        public void RegisterInstance<T>(T instance) where T : class
        {
            instances.Add(new KeyValuePair<System.Type, object>(typeof(T), instance));
        }

        public IEnumerable<T> GetAll<T>()
        {
            return instances.Where(x => x.Key == typeof(T)).Select(x => (T)x.Value);
        }
    }
}
