using Autofac;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// Registers the services of one database kind; found through DatabaseServiceProviderAttribute.
    /// </summary>
    public interface IDatabaseServiceProvider
    {
        void RegisterServices(ContainerBuilder builder);
    }
}
