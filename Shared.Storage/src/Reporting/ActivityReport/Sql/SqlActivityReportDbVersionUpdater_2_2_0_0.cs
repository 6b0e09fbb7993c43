/*
 * Upgrades the activity report database to 2.2.0.0. It runs UpgradeScript, then calls Patch, which
 * does nothing, and finally records the version through the supplied delegate.
 */
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;
using System;
using System.Threading;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    public class SqlActivityReportDbVersionUpdater_2_2_0_0 : ISqlDatabaseVersionUpdater
    {
        protected string UpgradeScript { get; set; }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable,
            string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            // UpgradeScript has a protected setter, so a derived class is expected to assign it
            // before Upgrade runs.
            queryable.ExecuteScriptAsync(UpgradeScript, CancellationToken.None).Wait();

            Patch(queryable, databaseName);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
        }

        public Version Version { get; } = new Version(2, 2, 0, 0);

        public bool ContainsPatch { get; } = true;
    }
}
