/*
 * Registers with Autofac the SQLite services for the "Document" database.
 * SqliteDocumentDatabaseConnectionInfoProvider is a single instance, and its ConnectionInfo feeds
 * the document database, the timelines and DocumentDatabase. All of them therefore point at the
 * same core file.
 */
using System.Data.Common;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Sqlite.Timelines;

namespace Shared.Storage.Sqlite.DocumentDb
{
    [DatabaseServiceProvider("SQLite", "Document")]
    public class SqliteDocumentDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterSqliteStorage();
            builder.RegisterSqliteDocumentDatabase(c => c.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().ConnectionInfo);

            builder.RegisterType<SqliteDocumentDatabaseConnectionInfoProvider>().SingleInstance();

            // The change logs of the timelines live in the core database too.
            builder.RegisterSqliteTimelines(c => c.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().ConnectionInfo);

            // Builds one shared DocumentDatabase from the SQL provider, a SqlDocumentDatabase over
            // the document provider and sequence, and the core connection info.
            builder.Register(c => new DocumentDatabase(
                c.Resolve<SqliteSqlDatabaseProvider>(),
                new SqlDocumentDatabase(
                    c.Resolve<SqliteDocumentDatabaseProvider>(),
                    c.Resolve<SqliteSequence>()
                ),
                c.Resolve<SqliteDocumentDatabaseConnectionInfoProvider>().ConnectionInfo
            )).SingleInstance();
        }
    }
}
