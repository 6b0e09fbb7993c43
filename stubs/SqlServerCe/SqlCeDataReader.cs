// Stand-in for System.Data.SqlServerCe.SqlCeDataReader: reads SQLite rows and types each value as SQL Server
// Compact types the column it was declared as (int, bigint, bit, uniqueidentifier, datetime, image, ...).
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public int FieldCount => reader.FieldCount;

        public object this[int ordinal] => GetValue(ordinal);

        public object this[string name] => GetValue(reader.GetOrdinal(name));

        public bool Read() => reader.Read();

        public string GetName(int ordinal) => reader.GetName(ordinal);

        public int GetOrdinal(string name) => reader.GetOrdinal(name);

        public bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);

        /// <summary>
        /// DBNull for NULL; otherwise the value converted to the CLR type of the declared column type.
        /// Expressions without a declared type keep SQLite's own type (long, double, string, byte[]).
        /// </summary>
        public object GetValue(int ordinal)
        {
            if (reader.IsDBNull(ordinal))
                return DBNull.Value;
            var type = reader.GetDataTypeName(ordinal).ToLowerInvariant();
            var paren = type.IndexOf('(');
            switch (paren < 0 ? type : type.Substring(0, paren).Trim())
            {
                case "int":
                    return reader.GetInt32(ordinal);
                case "smallint":
                    return reader.GetInt16(ordinal);
                case "tinyint":
                    return reader.GetByte(ordinal);
                case "bigint":
                    return reader.GetInt64(ordinal);
                case "bit":
                    return reader.GetInt64(ordinal) != 0;
                case "float":
                case "real":
                    return reader.GetDouble(ordinal);
                case "numeric":
                case "decimal":
                case "money":
                    return reader.GetDecimal(ordinal);
                case "uniqueidentifier":
                    return Guid.Parse(reader.GetString(ordinal));
                case "datetime":
                    return DateTime.Parse(reader.GetString(ordinal), CultureInfo.InvariantCulture, DateTimeStyles.None);
                case "image":
                case "varbinary":
                case "binary":
                case "rowversion":
                    return reader.GetFieldValue<byte[]>(ordinal);
                case "nvarchar":
                case "nchar":
                case "ntext":
                    return reader.GetString(ordinal);
                default:
                    return reader.GetValue(ordinal);
            }
        }

        public void Dispose() => reader.Dispose();
    }
}
