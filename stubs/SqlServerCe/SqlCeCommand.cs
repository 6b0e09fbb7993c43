// Stand-in for System.Data.SqlServerCe.SqlCeCommand: runs SQL Server Compact SQL on SQLite, translating the
// dialect the callers use (SELECT TOP n, INFORMATION_SCHEMA.TABLES) so the given SQL stays as written.
using System;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
        private static readonly Regex SetOperator = new Regex(@"\G\b(UNION|EXCEPT|INTERSECT)\b", RegexOptions.IgnoreCase);
        private static readonly Regex InformationSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);
        private readonly SqliteCommand command;

        internal SqlCeCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public string CommandText
        {
            get => command.CommandText;
            set => command.CommandText = Translate(value);
        }

        public SqlCeParameterCollection Parameters { get; }

        public SqlCeDataReader ExecuteReader() => new SqlCeDataReader(command.ExecuteReader());

        /// <summary>
        /// The first column of the first row, typed as the reader types it; null when there is no row.
        /// </summary>
        public object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public void Dispose() => command.Dispose();

        internal static string Translate(string sql)
        {
            sql = InformationSchemaTables.Replace(sql, "(SELECT name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table')");
            for (var match = Top.Match(sql); match.Success; match = Top.Match(sql))
            {
                // SELECT TOP n body -> SELECT * FROM (SELECT body LIMIT n); the body ends at the closing
                // bracket or set operator of its own level, so a TOP member of a UNION keeps its limit.
                var end = EndOfSelect(sql, match.Index + match.Length);
                var body = sql.Substring(match.Index + match.Length, end - match.Index - match.Length);
                var replacement = "SELECT * FROM (SELECT " + body.TrimEnd() + " LIMIT " + match.Groups[1].Value + ") ";
                sql = sql.Substring(0, match.Index) + replacement + sql.Substring(end);
            }
            return sql;
        }

        private static int EndOfSelect(string sql, int start)
        {
            var depth = 0;
            for (var i = start; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    var close = c == '[' ? ']' : c;
                    i = sql.IndexOf(close, i + 1);
                    if (i < 0) return sql.Length;
                }
                else if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) return i;
                else if (c == ';' && depth == 0) return i;
                else if (depth == 0 && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])) && SetOperator.IsMatch(sql, i)) return i;
            }
            return sql.Length;
        }
    }
}
