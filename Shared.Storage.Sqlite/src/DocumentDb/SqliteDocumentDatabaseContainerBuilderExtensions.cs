/*
 * Registers a SQLite document store in an Autofac container. It adds SQLite storage, a SQLite
 * sequence bound to the caller's connection delegate, the SQL provider as a singleton, and an
 * updater for the "Document" schema. The same delegate feeds both the sequence and the updater, so
 * the document tables are created in whichever database the caller points to.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sequences;
using Shared.Storage.Sqlite.Sequences;
using System;
using System.Collections.Generic;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.Sqlite.DocumentDb
{
    public static class SqliteDocumentDatabaseContainerBuilderExtensions
    {
        /// <summary>
        /// Builders that already received the provider registration; Add returns false for a
        /// repeat, so a second call on the same builder does not register the singleton twice. The
        /// set is static and never cleared, so it keeps each builder for the life of the process.
        /// </summary>
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterSqliteDocumentDatabase(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo)
        {
            builder.RegisterSqliteStorage();
            builder.RegisterSqliteSequence(getConnectionInfo);

            if (_registeredBuilders.Add(builder))
            {
                builder.RegisterType<SqliteDocumentDatabaseProvider>().SingleInstance();
            }

            builder.RegisterDatabaseUpdater(getConnectionInfo, @"Document", new ISqlDatabaseVersionUpdater[]
            {
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), DocumentDbScripts.V1_0_0_0),

                new SqlDocumentDbVersionUpdater_1_0_1_0(@"Key"),

                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 2, 0), null, DocumentDbScripts.V1_0_2_0),

                new SqlDocumentDbVersionUpdater_1_0_3_0(@"Key"),

                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 4, 0), null, DocumentDbScripts.V1_0_4_0),
            });
        }
    }
}
