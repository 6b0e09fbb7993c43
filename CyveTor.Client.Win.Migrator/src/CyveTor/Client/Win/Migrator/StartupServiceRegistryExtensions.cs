using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.Win.Migrator
{
    public static class StartupServiceRegistryExtensions
    {
        /// <summary>
        /// Registers the migrator's startup service: the migration itself.
        /// </summary>
        public static void RegisterOrUpdate(this IStartupServiceRegistry startupServiceRegistry)
        {
            startupServiceRegistry.RegisterOrUpdate<MigrationStartupService>();
        }
    }
}
