using System;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage.Sqlite.Timelines
{
    public static class SqliteTimelineContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the timeline service, the change-log tables and the entity-key index over the
        /// database getConnectionInfo names.
        /// </summary>
        public static void RegisterSqliteTimelines(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo)
        {
            // These two registrations lack IfNotRegistered, so calling this twice registers them
            // twice. In Autofac the last registration wins.
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqlChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>().SingleInstance();
            // This resolves the concrete SqliteSqlDatabaseProvider, registered AsSelf by
            // RegisterSqliteStorage. SqliteDocumentDatabaseProvider and SqliteSequence must be
            // resolvable as themselves. As a single instance, getConnectionInfo is called once.
            builder.Register(c => new SqlTimelineService(
                    c.Resolve<SqliteSqlDatabaseProvider>(),
                    getConnectionInfo(c),
                    new SqlDocumentDatabase(c.Resolve<SqliteDocumentDatabaseProvider>(), c.Resolve<SqliteSequence>()),
                    c.Resolve<ISqlTimelineDatabaseProvider>()))
                .As<ITimelineService>()
                .SingleInstance();

            // These are the version steps of the "Timeline" database. A new schema version goes at
            // the end with its own script.
            builder.RegisterDatabaseUpdater(getConnectionInfo, @"Timeline", new ISqlDatabaseVersionUpdater[]
            {
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), TimelineScripts.V1_0_0_0),
            });
        }
    }
}
