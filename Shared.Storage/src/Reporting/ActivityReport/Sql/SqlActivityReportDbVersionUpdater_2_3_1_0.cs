using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;
using System;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    /// <summary>
    /// Writes the common keys' UpperKey again from their key column, in the 400-character form
    /// of ToUpperKey.
    /// </summary>
    public class SqlActivityReportDbVersionUpdater_2_3_1_0 : ISqlDatabaseVersionUpdater
    {
        private readonly string _keyColumn;

        public SqlActivityReportDbVersionUpdater_2_3_1_0(string keyColumn)
        {
            _keyColumn = keyColumn;
        }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable,
            string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            // Checked here because PatchTable casts the queryable to IDatabaseTransaction for its
            // updates.
            if (!(queryable is IDatabaseTransaction))
            {
                throw new ArgumentException("Queryable must be transactional.");
            }

            Patch(queryable, databaseName);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            // Each table is paged and rewritten on its own, both in the caller's transaction.
            PatchTable(queryable, "Ar_CommonGroup");
            PatchTable(queryable, "Ar_CommonGroupList");
        }

        /// <summary>
        /// Recomputes UpperKey from _keyColumn with ToUpperKey, 1000 rows at a time in CommonId
        /// order. _keyColumn and tableName go into the SQL text, not parameters, so they must be
        /// plain column and table names.
        /// </summary>
        private void PatchTable(IDatabaseQueryable queryable, string tableName)
        {
            const int batchSize = 1000;
            var lastCommonId = 0;
            while (true)
            {
                var batch = queryable
                    .EnumerateValues($"select CommonId, {_keyColumn} from {tableName} where CommonId > @LastCommonId order by CommonId limit {batchSize}",
                        DbQueryParameter.Create("LastCommonId", lastCommonId))
                    .Select(row => new { CommonId = row[0].AsInt32(), Key = row[1].AsString() })
                    .ToArray();

                ((IDatabaseTransaction)queryable).ExecuteNonQueryAsync(batch.Select((b, i) => DbQuery.Create(
                        $"update {tableName} set UpperKey = @UpperKey{i} where CommonId = @CommonId{i}",
                        DbQueryParameter.Create($"UpperKey{i}", b.Key.ToUpperKey()),
                        DbQueryParameter.Create($"CommonId{i}", b.CommonId))),
                    CancellationToken.None).Wait();

                // A batch shorter than 1000 is the last; after exactly 1000 rows one more, empty,
                // batch is read.
                if (batch.Length < batchSize)
                    break;
                lastCommonId = batch.Last().CommonId;
            }
        }

        public Version Version { get; } = new Version(2, 3, 1, 0);

        public bool ContainsPatch { get; } = true;
    }
}
