using System;

namespace Shared.Storage.DatabaseVersioning
{
    /// <summary>
    /// The version a database is at, as kept in its registry.
    /// </summary>
    public class DatabaseVersionRow
    {
        public string DatabaseName { get; }

        public Version Version { get; }

        public string Timestamp { get; }

        public DatabaseVersionRow(string databaseName, Version version, string timestamp)
        {
            DatabaseName = databaseName;
            Version = version;
            Timestamp = timestamp;
        }
    }
}
