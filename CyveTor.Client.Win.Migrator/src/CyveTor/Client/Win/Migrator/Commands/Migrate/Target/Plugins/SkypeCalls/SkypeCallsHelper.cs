/*
 * Swaps the schema name for the call-log schema name.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            schemaName = "CyveTor.Plugins.CallLogBrowser";
            return true;
        }
    }
}
