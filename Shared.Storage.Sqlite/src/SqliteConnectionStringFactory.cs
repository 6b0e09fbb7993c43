using Microsoft.Data.Sqlite;

namespace Shared.Storage.Sqlite
{
    /// <summary>
    /// The password is not put into the connection string: OpenAsync(password, ...) keys each
    /// connection. Connections are not pooled, since a pooled connection would keep the key it
    /// was first opened with whatever password the next caller gives.
    /// </summary>
    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string CreateConnectionString(string databasePath, string password = "", bool createIfNotExists = false)
        {
            return new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = createIfNotExists ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
            }.ToString();
        }
    }
}
