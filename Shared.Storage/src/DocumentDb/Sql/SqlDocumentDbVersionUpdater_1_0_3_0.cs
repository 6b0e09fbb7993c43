using System;
using System.Threading;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// Gives the documents stored before the key column existed their id as key.
    /// </summary>
    public class SqlDocumentDbVersionUpdater_1_0_3_0 : ISqlDatabaseVersionUpdater
    {
        private readonly string _keyColumn;

        public SqlDocumentDbVersionUpdater_1_0_3_0(string keyColumn)
        {
            _keyColumn = keyColumn;
        }

        public Version Version { get; } = new Version(1, 0, 3, 0);

        public bool ContainsPatch { get; } = true;

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            // The patch runs inside the same update as the version write, so both are committed
            // together or neither is.
            Patch(queryable, databaseName);

            // The returned row is what the next step receives.
            return setDatabaseVersion(queryable, databaseName, Version);
        }

        /// <summary>
        /// Rows that already have a key are left alone, so running this again changes nothing more.
        /// _keyColumn goes into the SQL text as it stands.
        /// </summary>
        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            ((IDatabaseTransaction)queryable).ExecuteNonQueryAsync(
                $"update Document set {_keyColumn} = Id where {_keyColumn} is null", CancellationToken.None).Wait();
        }
    }
}
