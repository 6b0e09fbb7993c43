/*
 * Builds the SQL text for the user-report table named by a prefix. The placeholder names must
 * match the parameters SqlUserReportDatabase creates, and the select's column order must match the
 * indexes it reads rows back with.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.UserReporting.Sql
{
    public class SqlUserReportDatabaseProvider : ISqlUserReportDatabaseProvider
    {
        public DbTable UserTable { get; }

        public SqlUserReportDatabaseProvider(string tablePrefix)
        {
            UserTable = UserReportTables.UserTable(tablePrefix);
        }

        public string GetAllUsersSql()
        {
            return "select UserId, UserKey, Username, DisplayName, Name, UpdatedUtcTime, Timestamp, Other " +
                   "from " + UserTable.Name + " ";
        }

        public string UpdateUserSql()
        {
            return "update " + UserTable.Name + " set " +
                   "UserKey = @UserKey, Username = @Username, DisplayName = @DisplayName, Name = @Name, UpdatedUtcTime = @UpdatedUtcTime, Timestamp = @Timestamp, Other = @Other " +
                   "where UserId = @UserId";
        }

        public string DeleteUsersSql(IEnumerable<string> userIdParameters)
        {
            // Each name gets an @ prefix, so the names UserId0 and UserId1 give "where UserId in
            // (@UserId0, @UserId1)".
            return "delete from " + UserTable.Name + " " +
                   "where UserId in (" + string.Join(", ", userIdParameters.Select(p => "@" + p)) + ")";
        }

        public string DeleteAllUsersSql()
        {
            return "delete from " + UserTable.Name;
        }
    }
}
