using Autofac;
using Shared.Storage.Databases;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Registers the SQLite storage the client's databases are built on: the services of every
    /// SQLite database kind of this assembly. It lives in the storage assembly because the
    /// client's configurator takes each module assembly once, and its other four module
    /// assemblies are taken by SharedModule, CommonModule, ClientModule and
    /// ApplicationControllingModule.
    /// </summary>
    public class CommonOModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            DatabaseServiceProviderAttribute.RegisterServices(builder, typeof(CommonOModule).Assembly, "SQLite");
        }
    }
}
