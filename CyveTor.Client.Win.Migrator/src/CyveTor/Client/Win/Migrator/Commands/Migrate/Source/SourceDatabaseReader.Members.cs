using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveTor.Shared.Logging;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private readonly ScopeLog logger = new ScopeLog(nameof(SourceDatabaseReader));

        /// <summary>
        /// _log is another name for the same logger instance.
        /// </summary>
        private ScopeLog _log => logger;

        /// <summary>
        /// Fills the {0} of an IN list with the parameters' names: @folderId0, @folderId1, ...
        /// </summary>
        private static string FormatSqlWithParameters(string sql, Dictionary<string, object> parameters)
        {
            // Only the keys are used, in the dictionary's enumeration order. For example, keys
            // folderId0 and folderId1 turn "IN ({0})" into "IN (@folderId0, @folderId1)".
            return string.Format(sql, string.Join(", ", parameters.Keys.Select(name => "@" + name)));
        }

        private static long DbNumber(object value)
        {
            // Only a null reference maps to 0; any other value goes to Convert.
            return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static string DbString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string GetQueryListOfIntegers(int[] values)
        {
            // {1, 2, 3} gives "1,2,3", and an empty array gives an empty string.
            return string.Join(",", values);
        }
    }

    internal static class SqlTextExtensions
    {
        /// <summary>
        /// This behaves exactly like string.Format, written as an extension on the SQL text.
        /// </summary>
        public static string Format(this string sql, params object[] values)
        {
            return string.Format(sql, values);
        }
    }
}
