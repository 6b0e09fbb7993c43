using System;
using System.Threading;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// Adds the key column to the Document table. The column's name is given because it is a
    /// keyword that each database engine quotes its own way.
    /// </summary>
    public class SqlDocumentDbVersionUpdater_1_0_1_0 : ISqlDatabaseVersionUpdater
    {
        private readonly string _keyColumn;

        public SqlDocumentDbVersionUpdater_1_0_1_0(string keyColumn)
        {
            _keyColumn = keyColumn;
        }

        public Version Version { get; } = new Version(1, 0, 1, 0);

        public bool ContainsPatch { get; } = false;

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            queryable.ExecuteScriptAsync($"alter table Document add column {_keyColumn} text null;", CancellationToken.None).Wait();

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
        }
    }
}
