using Autofac;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Registers the shared services an application resolves from its container.
    /// </summary>
    public class SharedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartupServiceRegistry>().As<IStartupServiceRegistry>().SingleInstance();
            builder.RegisterType<StartupServiceController>().SingleInstance();
        }
    }
}
