using System;
using System.Linq;
using Shared.Storage.DatabaseVersioning;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    public static class SqlUpgradeHelper
    {
        public static DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow,
            ISqlDatabaseVersionUpdater[] updaters)
        {
            // Max throws on an empty array, so every chain needs at least one step.
            var newestVersion = updaters.Max(u => u.Version);
            // No version row means nothing has run yet, so the whole chain is needed.
            if (latestVersionRow == null || latestVersionRow.Version < newestVersion)
                return DatabaseVersionCheckResult.UpgradeRequired;

            return latestVersionRow.Version > newestVersion
                ? DatabaseVersionCheckResult.DatabaseIsNewer
                : DatabaseVersionCheckResult.UpToDate;
        }

        /// <summary>
        /// The steps after the database's version, in version order; all of them for a database
        /// with no version yet.
        /// </summary>
        public static ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow,
            ISqlDatabaseVersionUpdater[] updaters)
        {
            var version = latestVersionRow?.Version ?? new Version(0, 0);
            return updaters.Where(u => u.Version > version).OrderBy(u => u.Version).ToArray();
        }
    }
}
