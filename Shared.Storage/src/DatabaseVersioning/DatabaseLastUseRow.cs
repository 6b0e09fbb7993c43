using System;

namespace Shared.Storage.DatabaseVersioning
{
    /// <summary>
    /// When a database was last used, kept by database name.
    /// </summary>
    public class DatabaseLastUseRow
    {
        public string DatabaseName { get; }

        public DateTime UsedUtcTime { get; }

        public DatabaseLastUseRow(string databaseName, DateTime usedUtcTime)
        {
            DatabaseName = databaseName;
            UsedUtcTime = usedUtcTime;
        }
    }
}
