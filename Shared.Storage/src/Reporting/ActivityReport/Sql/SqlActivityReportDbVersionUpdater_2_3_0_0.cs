using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;
using System;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Json;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    /// <summary>
    /// Adds the SkipColor column of the groups and moves each group's SkipColor value out of its
    /// Other values into it; then cuts the common keys' UpperKey to 400 characters.
    /// </summary>
    public abstract class SqlActivityReportDbVersionUpdater_2_3_0_0 : ISqlDatabaseVersionUpdater
    {
        /// <summary>
        /// Must leave a SkipColor column on the group table, because Patch's updates set SkipColor
        /// and run right after this script.
        /// </summary>
        protected string UpgradeScript { get; set; }

        /// <summary>
        /// Up to batchSize rows (ReportId, GroupId, Name, Other) of @ReportId with GroupId above
        /// @LastGroupId, in ascending GroupId order.
        /// </summary>
        protected Func<int, string> CreateGetScript { get; set; }

        protected string PatchUpperKeyScript { get; set; }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable,
            string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            // This is checked before UpgradeScript runs. A queryable that is not a transaction is
            // then refused before the schema changes, not at Patch's cast once it has.
            if (!(queryable is IDatabaseTransaction))
            {
                throw new ArgumentException("Queryable must be transactional.");
            }

            queryable.ExecuteScriptAsync(UpgradeScript, CancellationToken.None).Wait();

            // Runs in the same transaction as the script, so the new column and the moved values
            // are written together.
            Patch(queryable, databaseName);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            var transaction = (IDatabaseTransaction)queryable;
            // Paging is per report, because the get script pages by GroupId within one @ReportId.
            var reportIds = queryable.EnumerateValues("select distinct ReportId from Ar_Group").Select(r => r[0].AsInt32()).ToArray();

            const int batchSize = 1000;
            foreach (var reportId in reportIds)
            {
                // Keyset paging: the first batch takes GroupIds above 0, and each later one
                // resumes after the last GroupId of the batch before.
                var lastGroupId = 0;
                while (true)
                {
                    var batch = queryable
                        .EnumerateValues(CreateGetScript(batchSize), DbQueryParameter.Create("ReportId", reportId), DbQueryParameter.Create("LastGroupId", lastGroupId))
                        .Select(row => new { GroupId = row[1].AsInt32(), Other = row[3].IsNull() ? null : JsonConvert.DeserializeObject<JObject>(row[3].AsString()) })
                        .ToArray();

                    // Only groups whose Other holds SkipColor are updated; a null Other, or one
                    // without the key, is left as it is. The index i keeps parameter names apart
                    // when a batch is sent together, e.g. @SkipColor0, @SkipColor1.
                    var queries = batch
                        .Where(g => g.Other?["SkipColor"] != null)
                        .Select((g, i) =>
                        {
                            // A SkipColor that cannot be converted to bool throws and fails the
                            // whole upgrade.
                            var skipColor = g.Other["SkipColor"].Value<bool>();
                            // Removed before Other is written back, so the value then lives only
                            // in the new column.
                            g.Other.Remove("SkipColor");
                            return DbQuery.Create(
                                $"update Ar_Group set SkipColor = @SkipColor{i}, Other = @Other{i} where ReportId = @ReportId{i} and GroupId = @GroupId{i}",
                                DbQueryParameter.Create($"SkipColor{i}", skipColor),
                                DbQueryParameter.Create($"Other{i}", JsonConvert.SerializeObject(g.Other, JsonSettings.Default)),
                                DbQueryParameter.Create($"ReportId{i}", reportId),
                                DbQueryParameter.Create($"GroupId{i}", g.GroupId));
                        })
                        .ToArray();
                    transaction.ExecuteNonQueryAsync(queries, CancellationToken.None).Wait();

                    // A batch shorter than 1000 is the last. With exactly 1000 groups one more,
                    // empty, batch is read.
                    if (batch.Length < batchSize)
                        break;
                    lastGroupId = batch.Last().GroupId;
                }
            }

            // Runs once for all reports, after every group has been moved.
            transaction.ExecuteNonQueryAsync(PatchUpperKeyScript, CancellationToken.None).Wait();
        }

        public Version Version { get; } = new Version(2, 3, 0, 0);

        public bool ContainsPatch { get; } = true;
    }
}
