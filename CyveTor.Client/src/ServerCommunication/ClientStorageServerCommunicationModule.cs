/*
 * Registers with Autofac the types the client uses to reach the server and to synchronize
 * timelines, screenshots and tag combinations. Autofac resolves constructor arguments by type, so
 * the order of these registrations does not matter.
 */
using Autofac;
using CyveTor.Client.HttpRequestSending;
using CyveTor.Client.Storage.Synchronization;
using CyveTor.Client.Storage.Synchronization.Screenshots;
using CyveTor.Client.TagCombinations;
using Oblatix.CyveTor.Shared.DeviceInformation;

namespace CyveTor.Client.ServerCommunication {
    public class ClientStorageServerCommunicationModule : Module {
        /// <summary>
        /// All are singletons, so one header source, one client factory with its caches and retry
        /// policy, and one synchronization service with its job state are shared by the whole container.
        /// </summary>
        protected override void Load(ContainerBuilder builder) {
            // The factory's constructor takes the URL cache, headers, retry policy and sender
            // cache, which are all registered below.
            builder.RegisterType<ServerHttpClientFactory>().SingleInstance();
            builder.RegisterType<ServerHttpHeaders>().SingleInstance();
            builder.RegisterType<TestServerConnection>().SingleInstance();
            builder.RegisterType<UrlCache>().SingleInstance();
            builder.RegisterType<HttpRequestSenderCache>().SingleInstance();
            // With As, only the interface is exposed, so consumers must ask for
            // IServerHttpRetryPolicy rather than the concrete class.
            builder.RegisterType<ServerHttpRetryPolicy>().As<IServerHttpRetryPolicy>().SingleInstance();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
            builder.RegisterType<TimelineSynchronizationFactory>().SingleInstance();
            builder.RegisterType<TimelineSynchronizationService>().SingleInstance();
            builder.RegisterType<ScreenshotSynchronizationFactory>().SingleInstance();
            builder.RegisterType<ScreenshotSynchronizationService>().SingleInstance();
            builder.RegisterType<ServerSynchronizationService>().SingleInstance();
            // Like the retry policy and device reader, it resolves only through its interface.
            builder.RegisterType<TagCombinationListDatabase>().As<ITagCombinationListDatabase>().SingleInstance();
        }
    }
}
