/*
 * Gives the upgrade process control over one SQLite database file: connections, transactions, file
 * creation and swapping the file with a copy. The constructor gets a non-pooled database object
 * and derives the path, key and name from the connection info. CreateTemporaryDatabaseBackup
 * copies the file into the temp directory and returns a second provider for that copy through the
 * factory. SwitchDatabaseWithTemporaryBackup later moves that copy over the original, after first
 * moving the original aside to a ".Backup" path, which is not deleted here. Version checks are
 * delegated to SqlUpgradeHelper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage.Sqlite.DatabaseInitialization
{
    public class SqliteDatabaseUpdateProvider : IDatabaseUpdaterProvider
    {
        private readonly SqliteDatabaseUpdateProviderFactory _providerFactory;
        private readonly TempFileHandler _tempFileHandler;
        private readonly ISqliteDatabaseProvider _provider;
        private readonly SqliteSqlDatabaseProvider _sqlDatabaseProvider;
        private readonly SqliteDatabase _database;
        private readonly SqlConnectionInfo _connectionInfo;

        public string DatabaseKey { get; }
        public string DatabaseName { get; }
        public string DatabasePath { get; }

        public SqliteDatabaseUpdateProvider(
            SqliteDatabaseUpdateProviderFactory providerFactory,
            TempFileHandler tempFileHandler,
            ISqliteDatabaseProvider provider,
            SqliteSqlDatabaseProvider sqlDatabaseProvider,
            SqlConnectionInfo connectionInfo)
        {
            _providerFactory = providerFactory;
            _tempFileHandler = tempFileHandler;
            _provider = provider;
            _sqlDatabaseProvider = sqlDatabaseProvider;
            // The sql provider must return a SqliteDatabase here, or construction fails with an
            // invalid cast.
            _database = (SqliteDatabase)sqlDatabaseProvider.GetNonConnectionPooledDatabase(connectionInfo);
            _connectionInfo = connectionInfo;

            DatabasePath = provider.GetDatabasePath(_connectionInfo.ConnectionString);
            // The key text comes from the connection info's string form, while the name is just
            // the file path.
            DatabaseKey = $"sqlite:{connectionInfo}";
            DatabaseName = DatabasePath;
        }

        public IDatabaseConnection OpenConnection()
        {
            // Blocks on the async open. Failures therefore surface wrapped in an
            // AggregateException rather than as the original exception.
            return _database.OpenConnectionAsync(CancellationToken.None).Result;
        }

        public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
        {
            return _sqlDatabaseProvider.CloseConnectionPoolAsync(cancellationToken);
        }

        /// <summary>
        /// Blocks on the async transaction start. The returned queryable is what CommitUpdate
        /// expects back.
        /// </summary>
        public IDatabaseQueryable StartUpdate()
        {
            return _database.StartTransactionAsync(CancellationToken.None).Result;
        }

        /// <summary>
        /// Only accepts the SqliteDatabaseTransaction produced by StartUpdate; any other queryable
        /// fails the cast.
        /// </summary>
        public void CommitUpdate(IDatabaseQueryable queryable)
        {
            ((SqliteDatabaseTransaction)queryable).Commit();
        }

        public virtual bool DatabaseExists()
        {
            return System.IO.File.Exists(DatabasePath);
        }

        /// <summary>
        /// Refuses to create over an existing file, so an existing database is never replaced here.
        /// </summary>
        public virtual void CreateDatabase()
        {
            if (DatabaseExists())
                throw new InvalidOperationException($"Database file '{DatabasePath}' already exists.");

            _provider.CreateDatabase(DatabasePath);

            ApplicationLog.WriteInfo($"Database file '{DatabasePath}' created.");
        }

        public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
        {
            ConsoleWriter.Info("Creating database backup ...");

            var sourceFileName = DatabasePath;
            // The copy's path is the database file name resolved in the temp directory with an
            // ".Upgrade" suffix. The directory is ensured before File.Copy, which needs it to
            // exist.
            var tmpFilePath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(sourceFileName), ".Upgrade");
            _tempFileHandler.EnsureTempDirectoryExists();
            System.IO.File.Copy(sourceFileName, tmpFilePath);

            // The new provider keeps the original connection settings but points at the copied
            // file.
            return _providerFactory.Create(_provider.GetConnectionInfoWithNewPath(_connectionInfo, tmpFilePath));
        }

        public virtual void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
        {
            // Only works with a backup made by CreateTemporaryDatabaseBackup, since it relies on
            // the Sqlite provider's DatabasePath.
            var tmpFilePath = ((SqliteDatabaseUpdateProvider)backup).DatabasePath;

            var backupPath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(tmpFilePath), ".Backup");
            // The original is moved aside first so that DatabasePath is free for the copy. If the
            // second move fails, the original is moved back.
            System.IO.File.Move(DatabasePath, backupPath);
            try
            {
                System.IO.File.Move(tmpFilePath, DatabasePath);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                System.IO.File.Move(backupPath, DatabasePath);
                throw;
            }
        }

        public Shared.Storage.DatabaseInitialization.Sql.DatabaseVersionCheckResult CheckDatabaseVersion(
            Shared.Storage.DatabaseVersioning.DatabaseVersionRow latestVersionRow,
            Shared.Storage.DatabaseVersioning.DatabaseLastUseRow lastUseRow,
            Shared.Storage.DatabaseInitialization.Sql.ISqlDatabaseVersionUpdater[] updaters)
        {
            // Delegates directly; the SQLite provider adds no logic of its own to the version
            // check.
            return Storage.DatabaseInitialization.Sql.SqlUpgradeHelper.CheckDatabaseVersion(
                latestVersionRow, lastUseRow, updaters);
        }

        public Shared.Storage.DatabaseInitialization.Sql.ISqlDatabaseVersionUpdater[] GetUpgraders(
            Shared.Storage.DatabaseVersioning.DatabaseVersionRow latestVersionRow,
            Shared.Storage.DatabaseVersioning.DatabaseLastUseRow lastUseRow,
            Shared.Storage.DatabaseInitialization.Sql.ISqlDatabaseVersionUpdater[] updaters)
        {
            return Storage.DatabaseInitialization.Sql.SqlUpgradeHelper.GetUpgraders(
                latestVersionRow, lastUseRow, updaters);
        }
    }
}
