using Autofac;
using Oblatix.CyveTor.Client.Main;
using Oblatix.CyveTor.Client.Main.Logic;

namespace Oblatix.CyveTor.Client
{
    /// <summary>
    /// Registers the client application: its controller, the startup service that initializes the
    /// controller, and the running instance, one each.
    /// </summary>
    public class ClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>().AsSelf().As<IApplicationController>().SingleInstance();
            builder.RegisterType<ApplicationControllerStartupService>().SingleInstance();
            builder.RegisterType<ClientApplicationInstance>().SingleInstance();
        }
    }
}
