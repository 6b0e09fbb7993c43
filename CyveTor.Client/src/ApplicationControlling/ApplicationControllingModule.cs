using Autofac;

namespace CyveTor.Client.ApplicationControlling
{
	/// <summary>
	/// Registers the controller that runs the client's startup services, and the client's own
	/// startup services. The services they use are registered by the other modules of this
	/// assembly.
	/// </summary>
	public class ApplicationControllingModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ClientApplicationController>().As<IApplicationController>().SingleInstance();
			builder.RegisterType<DatabaseUpdateStartupService>().SingleInstance();
			builder.RegisterType<ServerSynchronizationStartupService>().SingleInstance();
		}
	}
}
