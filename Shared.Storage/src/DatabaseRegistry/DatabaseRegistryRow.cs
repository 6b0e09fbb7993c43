using System;

namespace Shared.Storage.DatabaseRegistry
{
    /// <summary>
    /// One registry entry. Timestamp is the token that update and delete compare with the stored
    /// row.
    /// </summary>
    public class DatabaseRegistryRow
    {
        public string Key { get; }

        public string Value { get; }

        public string Timestamp { get; }

        public DateTime UpdatedUtcTime { get; }

        public DatabaseRegistryRow(string key, string value, string timestamp, DateTime updatedUtcTime)
        {
            Key = key;
            Value = value;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
        }
    }
}
