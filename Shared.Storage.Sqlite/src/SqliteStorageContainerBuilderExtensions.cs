using Autofac;
using Oblatix.CyveTor.Shared;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Sqlite.DatabaseBackup;
using Shared.Storage.Sqlite.DatabaseEncryption;
using Shared.Storage.Sqlite.DatabaseInitialization;
using Shared.Storage.Sqlite.DatabaseRegistry;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Shared.Storage.Sqlite
{
    public static class SqliteStorageContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the SQLite services every database kind uses, and the updater that brings
        /// the registered databases to their newest version. Safe to call more than once.
        /// </summary>
        public static void RegisterSqliteStorage(this ContainerBuilder builder)
        {
            // Every registration uses IfNotRegistered, so an earlier registration of the same
            // service wins. Repeat calls add nothing.
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance().IfNotRegistered(typeof(ISqliteConnectionStringFactory));
            // AsSelf lets the concrete provider be resolved directly.
            builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>().SingleInstance().IfNotRegistered(typeof(ISqliteDatabaseProvider));
            // AsSelf is needed because RegisterSqliteTimelines resolves the concrete
            // SqliteSqlDatabaseProvider.
            builder.RegisterType<SqliteSqlDatabaseProvider>().AsSelf().As<ISqlDatabaseProvider>().SingleInstance().IfNotRegistered(typeof(ISqlDatabaseProvider));
            builder.RegisterType<TempFileHandler>().SingleInstance().IfNotRegistered(typeof(TempFileHandler));
            builder.RegisterType<SqliteDatabaseUpdateProviderFactory>().AsSelf().As<ISqlDatabaseUpdaterProviderFactory>().SingleInstance().IfNotRegistered(typeof(ISqlDatabaseUpdaterProviderFactory));
            builder.RegisterType<SqliteDatabaseRegistryTableProvider>().As<IDatabaseRegistryTableProvider>().SingleInstance().IfNotRegistered(typeof(IDatabaseRegistryTableProvider));
            builder.RegisterType<DatabaseRegistryTable>().SingleInstance().IfNotRegistered(typeof(DatabaseRegistryTable));
            // DatabaseUpdater is shared by every database kind.
            builder.RegisterType<DatabaseUpdater>().SingleInstance().IfNotRegistered(typeof(DatabaseUpdater));
            builder.RegisterType<SqliteDatabaseBackupService>().As<ISqliteDatabaseBackupService>().SingleInstance().IfNotRegistered(typeof(ISqliteDatabaseBackupService));
            builder.RegisterType<SqliteActivityReportDatabaseProvider>().SingleInstance().IfNotRegistered(typeof(SqliteActivityReportDatabaseProvider));
            builder.RegisterType<SqliteDatabaseEncryptionService>().As<ISqliteDatabaseEncryptionService>().SingleInstance().IfNotRegistered(typeof(ISqliteDatabaseEncryptionService));
        }
    }
}
