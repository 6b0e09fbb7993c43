/*
 * Upgrades the activity report database to 2.1.0.0. It runs a subclass-supplied script, then
 * backfills UpperKey on Ar_CommonGroup and Ar_CommonGroupList from each row's CommonKey. The
 * backfill reads rows in pages of 1000 through the subclass's CreateGetScript and writes them back
 * in batched updates. The step finishes by recording the new version.
 */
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
    public abstract class SqlActivityReportDbVersionUpdater_2_1_0_0 : ISqlDatabaseVersionUpdater
    {
        protected string UpgradeScript { get; set; }

        protected Func<int, string, string> CreateGetScript { get; set; }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable,
            string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            // PatchTable casts the queryable to IDatabaseTransaction, so anything else is rejected
            // before the script runs.
            if (!(queryable is IDatabaseTransaction))
            {
                throw new ArgumentException("Queryable must be transactional.");
            }

            // Blocks on the async script so the schema changes exist before the backfill touches
            // the UpperKey column.
            queryable.ExecuteScriptAsync(UpgradeScript, CancellationToken.None).Wait();

            Patch(queryable, databaseName);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            PatchTable(queryable, "Ar_CommonGroup");
            PatchTable(queryable, "Ar_CommonGroupList");
        }

        /// <summary>
        /// Each page's last CommonId is passed as LastCommonId to request the next page. A short
        /// page ends the loop: 2500 rows give pages of 1000, 1000 and 500, then it stops, while
        /// exactly 1000 rows end after an empty second page.
        /// </summary>
        private void PatchTable(IDatabaseQueryable queryable, string tableName)
        {
            var queryableAsTransaction = (IDatabaseTransaction)queryable;

            const int batchSize = 1000;
            var lastCommonId = 0;
            do
            {
                var batch = queryable
                    .EnumerateValues(CreateGetScript(batchSize, tableName), new DbQueryParameter("LastCommonId", lastCommonId))
                    .Select(row => new { CommonId = row[0].AsInt32(), CommonKey = row[1].AsString() })
                    .ToArray();
                // One update per row, with index-suffixed parameter names so the whole page goes
                // in a single call.
                var upperKeyqueries = batch.Select((b, i) => DbQuery.Create(
                        $"update {tableName} set UpperKey = @UpperKey{i} where CommonId = @CommonId{i}",
                        new DbQueryParameter($"UpperKey{i}", b.CommonKey.ToUpperKey()),
                        new DbQueryParameter($"CommonId{i}", b.CommonId))
                );

                queryableAsTransaction.ExecuteNonQueryAsync(upperKeyqueries, CancellationToken.None).Wait();
                lastCommonId = batch.Length < batchSize ? 0 : batch.Last().CommonId;
            } while (lastCommonId > 0);
        }

        public Version Version { get; } = new Version(2, 1, 0, 0);

        public bool ContainsPatch { get; } = true;
    }
}
