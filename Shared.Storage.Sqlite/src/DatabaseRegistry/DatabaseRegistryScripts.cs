/*
 * Holds the SQL script that creates the Registry table, read once through ResourceHelper when the
 * class is first used.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.DatabaseRegistry
{
    public static class DatabaseRegistryScripts
    {
        public static readonly string CreateDatabaseRegistry = ResourceHelper.GetStringResource("DatabaseRegistry.Scripts.CreateDatabaseRegistry.sql");
    }
}
