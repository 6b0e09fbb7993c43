/*
 * Supplies SQLite connection info for the Document database by asking the app settings snapshot,
 * through the connection-string factory, for the "Document" setting with database type Other and
 * file CyveTorCore.db. The passwordless result is stored in ConnectionInfo, while
 * ConnectionInfoWithPassword repeats the same request with a password added. Both paths rely on
 * the two injected services, so they are kept as fields after construction.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.DocumentDb
{
    /// <summary>
    /// Connection to CyveTorCore.db under the "Document" setting. The connection without a
    /// password is built once, in the constructor.
    /// </summary>
    public class SqliteDocumentDatabaseConnectionInfoProvider : ISqlDocumentDatabaseConnectionInfoProvider
    {
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly ISqliteConnectionStringFactory _connectionStringFactory;

        public SqlConnectionInfo ConnectionInfo { get; }

        public SqliteDocumentDatabaseConnectionInfoProvider(
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            ISqliteConnectionStringFactory connectionStringFactory)
        {
            _appSettingsSnapshot = appSettingsSnapshot;
            _connectionStringFactory = connectionStringFactory;

            ConnectionInfo = appSettingsSnapshot.GetSqliteConnectionString(_connectionStringFactory, @"Document", DatabaseTypes.Other, @"CyveTorCore.db", null);
        }

        /// <summary>
        /// Builds a fresh SqlConnectionInfo on every call instead of caching it; apart from the
        /// password, its arguments must stay identical to the constructor's so both connections
        /// point at the same database.
        /// </summary>
        public SqlConnectionInfo ConnectionInfoWithPassword(string password)
        {
            return _appSettingsSnapshot.GetSqliteConnectionString(_connectionStringFactory, @"Document", DatabaseTypes.Other, @"CyveTorCore.db", password);
        }
    }
}
