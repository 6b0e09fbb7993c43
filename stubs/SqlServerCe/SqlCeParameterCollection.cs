// Stand-in for System.Data.SqlServerCe.SqlCeParameterCollection: binds @name parameters on the SQLite command.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Dates are bound in the text form the database stores them in, Guids in their text form, null as NULL.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            if (value is DateTime date)
                value = date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Globalization.CultureInfo.InvariantCulture);
            else if (value is Guid guid)
                value = guid.ToString();
            parameters.AddWithValue(parameterName.StartsWith("@") ? parameterName : "@" + parameterName, value ?? DBNull.Value);
        }
    }
}
