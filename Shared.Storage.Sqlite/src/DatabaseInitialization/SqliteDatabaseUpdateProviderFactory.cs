/*
 * Hands one temp-file handler and one pair of SQLite providers, together with itself, to every
 * update provider it builds, so providers for temporary upgrade copies reuse the same dependencies
 * as the original.
 */
using Oblatix.CyveTor.Shared;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Sqlite.DatabaseInitialization
{
    /// <summary>
    /// Builds update providers that share this factory's dependencies; each provider gets this
    /// factory so it can create providers for its temporary copies.
    /// </summary>
    public class SqliteDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
    {
        private readonly TempFileHandler _tempFileHandler;
        private readonly ISqliteDatabaseProvider _provider;
        private readonly SqliteSqlDatabaseProvider _sqlDatabaseProvider;

        public SqliteDatabaseUpdateProviderFactory(
            TempFileHandler tempFileHandler,
            ISqliteDatabaseProvider provider,
            SqliteSqlDatabaseProvider sqlDatabaseProvider)
        {
            _tempFileHandler = tempFileHandler;
            _provider = provider;
            _sqlDatabaseProvider = sqlDatabaseProvider;
        }

        /// <summary>
        /// Each call builds a new provider; the update provider's CreateTemporaryDatabaseBackup
        /// calls back here with connection info pointing at the copied file.
        /// </summary>
        public virtual IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo)
        {
            // Passing this lets the new provider build further providers through the same factory.
            return new SqliteDatabaseUpdateProvider(
                this,
                _tempFileHandler,
                _provider,
                _sqlDatabaseProvider,
                connectionInfo);
        }
    }
}
