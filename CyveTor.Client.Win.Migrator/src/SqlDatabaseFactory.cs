using System.IO;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sqlite;

/// <summary>
/// The migration's own connection to the target database.
/// </summary>
internal static class SqlDatabaseFactory
{
    public static ISqlDatabase Create(SqliteSqlDatabaseProvider provider, string connectionString)
    {
        return provider.GetDatabase(new SqlConnectionInfo(connectionString, null));
    }
}

/// <summary>
/// The connection string of the target database: the file named by the location setting, taken
/// relative to the target folder (an absolute setting stands as it is).
/// </summary>
internal static class TargetConnectionStringBuilder
{
    public static string Build(string databaseFile, string targetFolder)
    {
        return new SqliteConnectionStringFactory().CreateConnectionString(Path.Combine(targetFolder, databaseFile), null, true);
    }
}
