using System;
using Autofac;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    public static class DatabaseUpdaterContainerBuilderExtensions
    {
        /// <summary>
        /// Adds a version chain that DatabaseUpdater runs on the database getConnectionInfo names.
        /// </summary>
        public static void RegisterDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo,
            string name, ISqlDatabaseVersionUpdater[] updaters)
        {
            builder.Register(c => new DatabaseUpdaterRegistration(name, getConnectionInfo(c), updaters));
        }
    }
}
