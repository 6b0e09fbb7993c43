/*
 * Builds SQLite connection strings from a file path, an optional password and a create flag.
 */
namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string CreateConnectionString(string databasePath, string password = "", bool createIfNotExists = false);
    }
}
