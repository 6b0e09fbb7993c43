using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates, opens and upgrades one database, and can upgrade it through a temporary copy.
    /// </summary>
    public interface IDatabaseUpdaterProvider
    {
        string DatabaseKey { get; }

        string DatabaseName { get; }

        IDatabaseConnection OpenConnection();

        Task CloseConnectionPoolAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Starts the transaction an update runs in; CommitUpdate commits it.
        /// </summary>
        IDatabaseQueryable StartUpdate();

        void CommitUpdate(IDatabaseQueryable queryable);

        bool DatabaseExists();

        void CreateDatabase();

        IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup();

        void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup);

        DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);

        ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
    }
}
