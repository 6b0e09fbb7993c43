using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// Creates the registered startup services from the container and starts them one after
    /// another. The start succeeds when every service answers Success or Continue; a service that
    /// answers Failure or throws ends the start with Failure, and the services after it are not
    /// started. StopAsync stops the started services in reverse order.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly ILifetimeScope lifetimeScope;
        private readonly List<IStartupService> startedServices = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, ILifetimeScope lifetimeScope)
        {
            this.registry = registry;
            this.lifetimeScope = lifetimeScope;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var serviceType in registry.Services)
            {
                StartupServiceStartResult result;
                try
                {
                    var service = (IStartupService)lifetimeScope.Resolve(serviceType);
                    lock (startedServices)
                        startedServices.Add(service);
                    result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    return StartupServiceStartResult.Failure;
                }

                if (result != StartupServiceStartResult.Success && result != StartupServiceStartResult.Continue)
                {
                    Logger.Error("Startup service " + serviceType.Name + " did not start: " + result);
                    return result;
                }
            }
            return StartupServiceStartResult.Success;
        }

        /// <summary>
        /// Gives each service at most the timeout to stop; one that fails or takes longer is logged
        /// and the next one is stopped.
        /// </summary>
        public async Task StopAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            IStartupService[] services;
            lock (startedServices)
            {
                services = startedServices.ToArray();
                startedServices.Clear();
            }

            for (var i = services.Length - 1; i >= 0; i--)
            {
                using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    timeoutSource.CancelAfter(timeout);
                    try
                    {
                        var stop = services[i].StopAsync(timeoutSource.Token);
                        if (await Task.WhenAny(stop, Task.Delay(timeout)).ConfigureAwait(false) == stop)
                            await stop.ConfigureAwait(false);
                        else
                            Logger.Error("Startup service " + services[i].GetType().Name + " did not stop in time.");
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                    }
                }
            }
        }
    }
}
