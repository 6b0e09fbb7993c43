using System;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sequences;

namespace Shared.Storage.Sqlite.Sequences
{
    public static class SqliteSequenceContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the sequence, and the Sequences table for the database getConnectionInfo
        /// names. The sequence works in the database of the transaction it is given, so one
        /// instance serves every database.
        /// </summary>
        public static void RegisterSqliteSequence(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo)
        {
            builder.RegisterType<SqliteSequence>().AsSelf().As<ISequence>().SingleInstance().IfNotRegistered(typeof(ISequence));

            builder.RegisterDatabaseUpdater(getConnectionInfo, @"Sequence", new ISqlDatabaseVersionUpdater[]
            {
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), SequenceScripts.V1_0_0_0),
            });
        }
    }
}
