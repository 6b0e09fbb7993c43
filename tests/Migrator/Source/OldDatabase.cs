using System.IO;
using Microsoft.Data.Sqlite;

namespace CyveTor.Tests.Migrator.Source
{
    /// <summary>
    /// Builds the tests' old database (OldDatabase.sql) as an SQLite file encrypted with the given password.
    /// </summary>
    public static class OldDatabase
    {
        public static string Script => Path.Combine(Path.GetDirectoryName(typeof(OldDatabase).Assembly.Location), "Migrator", "Source", "OldDatabase.sql");

        /// <summary>
        /// extraSql runs after the script, e.g. to add the tables that readers of other old schema generations read.
        /// </summary>
        public static void Create(string path, string password, string extraSql = "")
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Password = password, Pooling = false };
            using (var connection = new SqliteConnection(builder.ToString()))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Script) + extraSql;
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
