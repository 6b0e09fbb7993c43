// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact is not served): opens the
// database file named by the SQL Server Compact connection string as an SQLite file through Microsoft.Data.Sqlite,
// encrypted with SQLite3 Multiple Ciphers when the connection string gives a password.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly string password;

        /// <summary>
        /// Takes the SQL Server Compact connection string as written: Data Source and Password are kept,
        /// keywords SQLite has no use for (Max Database Size, ...) are dropped. The file must exist.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var target = new SqliteConnectionStringBuilder { Mode = SqliteOpenMode.ReadWrite };
            if (source.TryGetValue("Data Source", out var dataSource))
                target.DataSource = (string)dataSource;
            if (source.TryGetValue("Password", out var value))
                password = (string)value;
            connection = new SqliteConnection(target.ToString());
        }

        /// <summary>
        /// Opens the file and keys it with the password (the key is handed to SQLite3 Multiple Ciphers directly:
        /// Microsoft.Data.Sqlite's Password reads the file before keying it). A password that does not open
        /// the file is refused here (SQLite error 26, not a database).
        /// </summary>
        public void Open()
        {
            connection.Open();
            if (!string.IsNullOrEmpty(password))
                SQLitePCL.raw.sqlite3_key(connection.Handle, Text.Encoding.UTF8.GetBytes(password));
            using (var probe = connection.CreateCommand())
            {
                probe.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                probe.ExecuteScalar();
            }
        }

        public void Close() => connection.Close();

        public SqlCeCommand CreateCommand() => new SqlCeCommand(connection.CreateCommand());

        public void Dispose() => connection.Dispose();
    }
}
