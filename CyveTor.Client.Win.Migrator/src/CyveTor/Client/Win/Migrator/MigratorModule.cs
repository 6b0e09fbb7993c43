using Autofac;

namespace CyveTor.Client.Win.Migrator
{
    public class MigratorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>().SingleInstance();

            // The storage of the target: the SQLite document database with its sequences, the
            // change logs (timeline service, content and change tables, entity-key index) and the
            // DocumentDatabase the stores write through, all in the one target database file.
            global::Shared.Storage.Databases.DatabaseServiceProviderAttribute.RegisterServices(builder,
                typeof(global::Shared.Storage.Sqlite.DocumentDb.SqliteDocumentDatabaseServiceProvider).Assembly, "SQLite");
            // Any concrete type counts as registered in this container, so the storage's
            // registrations made only "if not registered" are skipped for these three: they and
            // their interfaces are registered here.
            builder.RegisterType<global::Shared.Storage.Sqlite.SqliteSqlDatabaseProvider>().AsSelf()
                .As<global::Shared.Storage.Databases.Sql.ISqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<global::Shared.Storage.Sqlite.DatabaseInitialization.SqliteDatabaseUpdateProviderFactory>().AsSelf()
                .As<global::Shared.Storage.DatabaseInitialization.Sql.ISqlDatabaseUpdaterProviderFactory>().SingleInstance();
            builder.RegisterType<global::Shared.Storage.Sqlite.Sequences.SqliteSequence>().AsSelf()
                .As<global::Shared.Storage.Sequences.ISequence>().SingleInstance();
            builder.RegisterType<Oblatix.CyveTor.Shared.DeviceInformation.DeviceInfoReader>()
                .As<Oblatix.CyveTor.Shared.DeviceInformation.IDeviceInfoReader>().SingleInstance();

            // The migration; the target database is created (or brought to its newest version)
            // before the migration that writes it is built.
            builder.RegisterType<MigrationStartupService>()
                .OnPreparing(e => e.Context.Resolve<global::Shared.Storage.DatabaseInitialization.DatabaseUpdater>().UpdateDatabases());

            // Any request for the snapshot interface is served by the resolved GlobalAppSettings,
            // so both names reach the same settings object.
            builder.Register<Oblatix.CyveTor.Shared.AppSettings.IGlobalAppSettingsSnapshot>(
                c => c.Resolve<Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings>());

            // One shared SqlDocumentDatabase is built from the SQLite provider and sequence, so
            // every store resolving it works against the same document database instance.
            builder.Register<global::Shared.Storage.DocumentDb.SqlDocumentDatabase>(c => new global::Shared.Storage.DocumentDb.SqlDocumentDatabase(
                c.Resolve<global::Shared.Storage.Sqlite.DocumentDb.SqliteDocumentDatabaseProvider>(),
                c.Resolve<global::Shared.Storage.Sqlite.Sequences.SqliteSequence>()))
                .SingleInstance(); // Important instance is shared

            // Target stores are single instances, so every consumer within the container shares
            // one per type.
            builder.RegisterType<Commands.Migrate.Target.RecentSearch.RecentSearchesDatabase>().SingleInstance();
            builder.RegisterType<Commands.Migrate.Target.Core.TargetCoreDatabase>().SingleInstance();
            builder.RegisterType<Commands.Migrate.Target.ActiveTag.LastActiveTagDatabase>().SingleInstance();
            builder.RegisterType<Commands.Migrate.Target.TagSource.TagSourceInstanceDatabase>().SingleInstance();
            builder.RegisterType<Commands.Migrate.Target.TagSource.TagCombinationListDatabase>().SingleInstance();
            builder.RegisterType<Commands.Migrate.Target.Statistics.StatisticsDatabase>().SingleInstance();
            builder.RegisterType<global::Shared.Storage.Timesheets.TimesheetDatabase>().SingleInstance();
            builder.RegisterType<global::Shared.Storage.QuickBooksSettings.QuickBooksSettingsDatabase>().SingleInstance();
            builder.RegisterType<global::Shared.Storage.AppSettings.SettingsDatabase>().SingleInstance();

            // Registered without SingleInstance, so each resolution gets a new SourceTagStore.
            builder.RegisterType<Commands.Migrate.Source.SourceTagStore>().As<Commands.Migrate.Source.ISourceTagStore>();

            // Exposed only through its interfaces, so consumers must depend on an interface, not
            // ProgressReport itself.
            builder.RegisterType<Commands.Migrate.ProgressReport>().AsImplementedInterfaces();
        }
    }
}
