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
    /// Creates the hours table and fills it: the SQL adds the start hour of every activity and the
    /// end hour of those crossing one hour boundary; the activities crossing more get their other
    /// hours here.
    /// </summary>
    public abstract class SqlActivityReportDbVersionUpdater_2_4_0_0 : ISqlDatabaseVersionUpdater
    {
        protected string UpgradeScript { get; set; }

        protected string DeleteTableContentsScript { get; set; }

        protected string CreateGetInsertAllSingleHourActivitiesScript { get; set; }

        /// <summary>
        /// Up to batchSize rows (StartLocalTime, EndLocalTime, ActivityId) of the activities of
        /// @ReportId crossing more than one hour boundary, with ActivityId above @LastActivityId,
        /// in ascending ActivityId order.
        /// </summary>
        protected Func<int, string> CreateGetScript { get; set; }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable,
            string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            if (!(queryable is IDatabaseTransaction))
            {
                throw new ArgumentException("Queryable must be transactional.");
            }

            queryable.ExecuteScriptAsync(UpgradeScript, CancellationToken.None).Wait();

            Patch(queryable, databaseName);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            var transaction = (IDatabaseTransaction)queryable;
            transaction.ExecuteNonQueryAsync(DeleteTableContentsScript, CancellationToken.None).Wait();
            transaction.ExecuteNonQueryAsync(CreateGetInsertAllSingleHourActivitiesScript, CancellationToken.None).Wait();

            var reportIds = queryable.EnumerateValues("select distinct ReportId from Ar_Activity").Select(r => r[0].AsInt32()).ToArray();
            const int batchSize = 1000;
            foreach (var reportId in reportIds)
            {
                var lastActivityId = 0;
                while (true)
                {
                    var batch = queryable
                        .EnumerateValues(CreateGetScript(batchSize), DbQueryParameter.Create("ReportId", reportId), DbQueryParameter.Create("LastActivityId", lastActivityId))
                        .Select(row => new { Start = row[0].AsDateTime(), End = row[1].AsDateTime(), ActivityId = row[2].AsInt32() })
                        .ToArray();

                    // The first hour is already in the table from the SQL above.
                    var queries = batch
                        .SelectMany(a => ActivityHours.Get(a.Start, a.End).Skip(1).Select(hour => new { a.ActivityId, Hour = hour }))
                        .Select((x, i) => DbQuery.Create(
                            $"insert into Ar_ActivityByHour(ReportId, Hour, ActivityId) values (@ReportId{i}, @Hour{i}, @ActivityId{i})",
                            DbQueryParameter.Create($"ReportId{i}", reportId),
                            DbQueryParameter.Create($"Hour{i}", x.Hour),
                            DbQueryParameter.Create($"ActivityId{i}", x.ActivityId)))
                        .ToArray();
                    transaction.ExecuteNonQueryAsync(queries, CancellationToken.None).Wait();

                    if (batch.Length < batchSize)
                        break;
                    lastActivityId = batch.Last().ActivityId;
                }
            }
        }

        public Version Version { get; } = new Version(2, 4, 0, 0);

        public bool ContainsPatch { get; } = true;
    }
}
