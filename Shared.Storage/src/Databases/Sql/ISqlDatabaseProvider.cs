using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Databases.Sql
{
    /// <summary>
    /// Gives the database that a connection info names.
    /// </summary>
    public interface ISqlDatabaseProvider
    {
        ISqlDatabase GetDatabase(SqlConnectionInfo connectionInfo);
    }
}
