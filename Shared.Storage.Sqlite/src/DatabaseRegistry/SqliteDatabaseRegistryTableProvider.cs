/*
 * Supplies SQLite SQL text for the Registry key-value table. Update and delete match both the key
 * and @CurrentTimestamp, so they affect no row once the stored Timestamp has changed since it was
 * read.
 */
using Shared.Storage.DatabaseRegistry;

namespace Shared.Storage.Sqlite.DatabaseRegistry
{
    public class SqliteDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
    {
        public string CreateScript()
        {
            return DatabaseRegistryScripts.CreateDatabaseRegistry;
        }

        public string TableExistsSql()
        {
            // Returns a row only when a table named Registry exists, found through sqlite_master.
            return "select 1 from sqlite_master where type='table' AND name='Registry'";
        }

        public string CreateSql()
        {
            return @"insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";
        }

        public string UpdateSql()
        {
            return @"update Registry set Value = @Value, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string DeleteSql()
        {
            return @"delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string GetByKeySql()
        {
            return @"select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";
        }

        public string GetByKeyStartSql()
        {
            // LIKE adds no wildcard of its own, so the caller must include it in
            // @RegistryKeyStart. Any % or _ inside a key also acts as a pattern.
            return @"select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
        }
    }
}
