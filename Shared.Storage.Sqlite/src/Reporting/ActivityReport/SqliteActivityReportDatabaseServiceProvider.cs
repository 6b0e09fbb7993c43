using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport.Updaters;
using System;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
    [DatabaseServiceProvider(@"SQLite", @"ActivityReport")]
    public class SqliteActivityReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// One entity report cache per service provider instance, created when the singleton
        /// database is first built and then reused by it.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterSqliteStorage();

            // The document tables live in the activity report database. The delegate resolves
            // ISqlActivityReportDatabaseProvider, which is registered further down; Autofac runs
            // the delegate only at resolve time, so that order does not matter.
            builder.RegisterSqliteDocumentDatabase(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionInfo);

            //Repositories
            builder
                .Register(c => new SqlActivityReportDatabase(
                    c.Resolve<SqliteSqlDatabaseProvider>(),
                    c.Resolve<ISqlActivityReportDatabaseProvider>(),
                    new SqliteEntityReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new Shared.Storage.Reporting.EnvironmentReporting.Sql.SqlEnvironmentReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new Shared.Storage.Reporting.UserReporting.Sql.SqlUserReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new Shared.Storage.Reporting.TeamReporting.Sql.SqlTeamReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    new Shared.Storage.Reporting.CategoryReporting.Sql.SqlCategoryReportDatabaseProvider(SqliteActivityReportDatabaseProvider.TablePrefix),
                    c.Resolve<SqliteSequence>(),
                    new SqlReportingDatabase(
                        new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                        c.Resolve<IObserver<ReportSaved>>(),
                        c.Resolve<Shared.Storage.DocumentCaching.TimestampedDocumentWithAgeCache<SqlReport>>()),
                    new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                    _entityReportCache.Value,
                    c.Resolve<SqlActivityReportCache>(),
                    c.Resolve<Shared.Storage.Reporting.CommonQueries.CommonReportingQueries>()))
                .As<IActivityReportDatabase>()
                .SingleInstance();

            // Registered both as itself and as the interface that the connection delegates in this
            // method resolve, so all of them share one singleton.
            builder
                .RegisterType<SqliteActivityReportDatabaseProvider>()
                .AsSelf()
                .As<ISqlActivityReportDatabaseProvider>()
                .SingleInstance();

            //Database updater
            builder.RegisterDatabaseUpdater(
                c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionInfo,
                @"ActivityReport",
                new ISqlDatabaseVersionUpdater[]
                {
                    new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0),
                        (EntityReportDbScripts.V1_0_0_0 + ActivityReportDbScripts.V1_0_0_0)
                            .Replace(@"{tablePrefix}", @"Ar_")),

                    new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 1, 0),
                        null,
                        ActivityReportDbScripts.V1_0_1_0.Replace(@"{tablePrefix}", @"Ar_")),

                    new SqlScriptDatabaseVersionUpdater(new Version(2, 0, 0, 0),
                        (
                        // Sqlite does not support column dropping
                        EntityReportDbScripts.V1_0_0_0_Drop.Replace(@"{tablePrefix}", @"Gr_")
                        + ActivityReportDbScripts.V1_0_0_0_GroupReportDrop.Replace(@"{tablePrefix}", @"Gr_")
                        + EntityReportDbScripts.V1_0_0_0_Drop.Replace(@"{tablePrefix}", @"Ar_")
                        + ActivityReportDbScripts.V1_0_1_0_Drop.Replace(@"{tablePrefix}", @"Ar_")
                        + EntityReportDbScripts.V2_0_0_0.Replace(@"{tablePrefix}", @"Ar_")
                        + ActivityReportDbScripts.V2_0_0_0.Replace(@"{tablePrefix}", @"Ar_")
                        + Reporting.EnvironmentReporting.EnvironmentReportingScripts.V1_0_0_0.Replace(@"{tablePrefix}", @"Ar_")
                        + Reporting.UserReporting.UserReportingScripts.V1_0_0_0.Replace(@"{tablePrefix}", @"Ar_")
                        + Reporting.TeamReporting.TeamReportingScripts.V1_0_0_0.Replace(@"{tablePrefix}", @"Ar_")
                        + Reporting.CategoryReporting.CategoryReportingScripts.V1_0_0_0.Replace(@"{tablePrefix}", @"Ar_")),
                        null,
                            (x, registryTable) =>
                            {
                                registryTable
                                    .GetByKeyStart(x, @"Database/GroupReport")
                                    .Each(e => registryTable.DeleteAsync(x, e.Key, e.Timestamp).Wait());
                            }),

                    new SqliteActivityReportDbVersionUpdater_2_1_0_0(
                        ActivityReportDbScripts.V2_1_0_0.Replace(@"{tablePrefix}", @"Ar_")),

                    new SqliteActivityReportDbVersionUpdater_2_2_0_0(
                        ActivityReportDbScripts.V2_2_0_0.Replace(@"{tablePrefix}", @"Ar_")),

                    new SqliteActivityReportDbVersionUpdater_2_3_0_0(
                        ActivityReportDbScripts.V2_3_0_0.Replace(@"{tablePrefix}", @"Ar_")),

                    new SqlActivityReportDbVersionUpdater_2_3_1_0(@"Key"),

                    new SqliteActivityReportDbVersionUpdater_2_4_0_0(
                        ActivityReportDbScripts.V2_4_0_0.Replace(@"{tablePrefix}", @"Ar_"))
                }
            );
        }
    }
}
