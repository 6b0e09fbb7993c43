using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    /// <summary>
    /// A named version chain for the database a connection info names.
    /// </summary>
    public class DatabaseUpdaterRegistration
    {
        public string Name { get; }

        public SqlConnectionInfo ConnectionInfo { get; }

        public ISqlDatabaseVersionUpdater[] Updaters { get; }

        public DatabaseUpdaterRegistration(string name, SqlConnectionInfo connectionInfo, ISqlDatabaseVersionUpdater[] updaters)
        {
            Name = name;
            ConnectionInfo = connectionInfo;
            Updaters = updaters;
        }
    }
}
