using Autofac;

namespace CyveTor.Client.ServerCommunication {
    public class ClientStorageServerCommunicationModule : Module {
        /// <summary>
        /// All three are singletons, so one header source and one client factory are shared by the
        /// whole container.
        /// </summary>
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<ServerHttpClientFactory>().SingleInstance();
            builder.RegisterType<ServerHttpHeaders>().SingleInstance();
            builder.RegisterType<TestServerConnection>().SingleInstance();
        }
    }
}
