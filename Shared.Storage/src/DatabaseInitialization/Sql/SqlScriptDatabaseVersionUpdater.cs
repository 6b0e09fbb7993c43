using System;
using System.Threading;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    /// <summary>
    /// A version step made of scripts: the create script runs on a database with no version yet,
    /// the upgrade script on an older one; a step with only one of them runs that one in both
    /// cases. The patch runs after the script.
    /// </summary>
    public class SqlScriptDatabaseVersionUpdater : ISqlDatabaseVersionUpdater
    {
        private readonly string _createScript;
        private readonly string _upgradeScript;
        private readonly Action<IDatabaseQueryable, DatabaseRegistryTable> _patch;

        public Version Version { get; }

        public bool ContainsPatch => _patch != null;

        public SqlScriptDatabaseVersionUpdater(Version version, string createScript, string upgradeScript = null,
            Action<IDatabaseQueryable, DatabaseRegistryTable> patch = null)
        {
            Version = version;
            _createScript = createScript;
            _upgradeScript = upgradeScript;
            _patch = patch;
        }

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName,
            DatabaseVersionRow latestVersionRow, SetDatabaseVersion setDatabaseVersion)
        {
            var script = latestVersionRow == null ? _createScript ?? _upgradeScript : _upgradeScript ?? _createScript;
            if (script != null)
                queryable.ExecuteScriptAsync(script, CancellationToken.None).Wait();

            _patch?.Invoke(queryable, registryTable);

            return setDatabaseVersion(queryable, databaseName, Version);
        }

        /// <summary>
        /// The patch needs the registry table, so it runs only inside Upgrade.
        /// </summary>
        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
            throw new NotSupportedException("The patch of a script step runs inside Upgrade.");
        }
    }
}
