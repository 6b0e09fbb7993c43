using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> services = new List<Type>();

        public IReadOnlyList<Type> Services
        {
            get
            {
                // A copy, so callers can enumerate while others register.
                lock (services)
                    return services.ToArray();
            }
        }

        public void RegisterOrUpdate<TService>() where TService : IStartupService
        {
            lock (services)
            {
                // A repeat keeps the type's first position; order is registration order.
                if (!services.Contains(typeof(TService)))
                    services.Add(typeof(TService));
            }
        }
    }
}
