using System;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    internal static class SqliteCommands
    {
        /// <summary>
        /// A command with the parameters bound by name (@Name); null is bound as NULL.
        /// </summary>
        public static SqliteCommand Create(SqliteConnection connection, SqliteTransaction transaction, string sql, DbQueryParameter[] parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            }

            return command;
        }
    }
}
