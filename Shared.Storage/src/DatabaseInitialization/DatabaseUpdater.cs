using System;
using System.Collections.Generic;
using System.Threading;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Brings every registered database to the newest version of its chain. A database that does
    /// not exist is created and runs the whole chain; one at an older version is upgraded step by
    /// step in a temporary copy that replaces it only when every step has succeeded. Each chain
    /// keeps its version in the registry under "Database/{name}/Version".
    /// </summary>
    public class DatabaseUpdater
    {
        private readonly IEnumerable<DatabaseUpdaterRegistration> _registrations;
        private readonly ISqlDatabaseUpdaterProviderFactory _providerFactory;
        private readonly DatabaseRegistryTable _registryTable;

        public DatabaseUpdater(
            IEnumerable<DatabaseUpdaterRegistration> registrations,
            ISqlDatabaseUpdaterProviderFactory providerFactory,
            DatabaseRegistryTable registryTable)
        {
            _registrations = registrations;
            _providerFactory = providerFactory;
            _registryTable = registryTable;
        }

        /// <summary>
        /// Registrations run in order; an exception stops the ones after it.
        /// </summary>
        public void UpdateDatabases()
        {
            foreach (var registration in _registrations)
                Update(registration);
        }

        public void Update(DatabaseUpdaterRegistration registration)
        {
            var provider = _providerFactory.Create(registration.ConnectionInfo);
            if (!provider.DatabaseExists())
                provider.CreateDatabase();

            DatabaseVersionRow latestVersionRow;
            using (var connection = provider.OpenConnection())
            {
                // A database without the registry table has never recorded a version, so it counts
                // as new and gets every step.
                latestVersionRow = _registryTable.TableExists(connection) ? GetVersion(connection, registration.Name) : null;
            }

            var check = provider.CheckDatabaseVersion(latestVersionRow, null, registration.Updaters);
            // Opening a database written by a newer program would risk losing what it added, so
            // this stops instead.
            if (check == DatabaseVersionCheckResult.DatabaseIsNewer)
                throw new InvalidOperationException($"Database '{provider.DatabaseName}' ({registration.Name}) is at version {latestVersionRow.Version}, newer than this program knows.");
            if (check == DatabaseVersionCheckResult.UpToDate)
                return;

            var upgraders = provider.GetUpgraders(latestVersionRow, null, registration.Updaters);
            // A database with no recorded version runs the whole chain in place, with no copy
            // taken first.
            if (latestVersionRow == null)
            {
                RunUpgraders(provider, registration.Name, latestVersionRow, upgraders);
                return;
            }

            // Pooled connections are closed before the copy is taken, and the copy's own pool
            // before it replaces the original. If any step throws, the switch below is never
            // reached and the original stays as it was.
            provider.CloseConnectionPoolAsync(CancellationToken.None).Wait();
            var copy = provider.CreateTemporaryDatabaseBackup();
            RunUpgraders(copy, registration.Name, latestVersionRow, upgraders);
            copy.CloseConnectionPoolAsync(CancellationToken.None).Wait();
            provider.SwitchDatabaseWithTemporaryBackup(copy);
        }

        private void RunUpgraders(IDatabaseUpdaterProvider provider, string databaseName, DatabaseVersionRow versionRow, ISqlDatabaseVersionUpdater[] upgraders)
        {
            var queryable = provider.StartUpdate();
            try
            {
                // The table is created first because every step records its version in it through
                // SetVersion.
                _registryTable.EnsureCreatedAsync(queryable, CancellationToken.None).Wait();
                foreach (var upgrader in upgraders)
                    versionRow = upgrader.Upgrade(queryable, _registryTable, databaseName, versionRow, SetVersion);

                // Only reached when every step has succeeded, so a failing step leaves nothing
                // committed.
                provider.CommitUpdate(queryable);
            }
            finally
            {
                (queryable as IDisposable)?.Dispose();
            }
        }

        private DatabaseVersionRow GetVersion(IDatabaseQueryable queryable, string databaseName)
        {
            var row = _registryTable.GetByKey(queryable, GetVersionKey(databaseName));
            // A stored value that is not a valid version makes Version.Parse throw.
            return row == null ? null : new DatabaseVersionRow(databaseName, Version.Parse(row.Value), row.Timestamp);
        }

        private DatabaseVersionRow SetVersion(IDatabaseQueryable queryable, string databaseName, Version version)
        {
            var key = GetVersionKey(databaseName);
            var current = _registryTable.GetByKey(queryable, key);
            // The first write of a key creates the row. Later writes pass the timestamp just read,
            // so a change in between throws DBConcurrencyException.
            var row = current == null
                ? _registryTable.CreateAsync(queryable, key, version.ToString(), CancellationToken.None).Result
                : _registryTable.UpdateAsync(queryable, key, version.ToString(), current.Timestamp, CancellationToken.None).Result;
            return new DatabaseVersionRow(databaseName, version, row.Timestamp);
        }

        private static string GetVersionKey(string databaseName)
        {
            // For example, the name "Documents" gives "Database/Documents/Version".
            return $"Database/{databaseName}/Version";
        }
    }
}
