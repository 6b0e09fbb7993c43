using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace Oblatix.CyveTor.Shared.Database
{
    /// <summary>
    /// The query helper over an open SqlCeConnection: SQL with @name parameters, as a scalar, a reader or
    /// rows of values.
    /// </summary>
    public static class SqlCeConnectionExtensions
    {
        /// <summary>
        /// The first column of the first row converted to T; default(T) (null) when there is no row or
        /// the value is NULL.
        /// </summary>
        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                var value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                    return default(T);
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)(type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
            }
        }

        public static SqlCeDataReader ExecuteReader(this SqlCeConnection connection, string sql)
        {
            return connection.ExecuteReader(sql, new Dictionary<string, object>());
        }

        public static SqlCeDataReader ExecuteReader(this SqlCeConnection connection, string sql, Dictionary<string, object> parameters)
        {
            // The command stays undisposed: disposing it would close the reader handed out.
            return CreateCommand(connection, sql, parameters).ExecuteReader();
        }

        /// <summary>
        /// Lazily yields each row as an array of values, NULL given as null.
        /// </summary>
        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var reader = connection.ExecuteReader(sql, ToDictionary(parameters)))
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    yield return row;
                }
            }
        }

        private static Dictionary<string, object> ToDictionary(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var result = new Dictionary<string, object>();
            foreach (var parameter in parameters)
                result[parameter.Key] = parameter.Value;
            return result;
        }

        private static SqlCeCommand CreateCommand(SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            return command;
        }
    }
}
