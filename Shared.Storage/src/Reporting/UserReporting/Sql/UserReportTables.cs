/*
 * Defines the column layout and name of the user report table; a prefix of "Rpt" yields the table
 * "RptUser". Insert rows built in SqlUserReportDatabase list their values in this same column
 * order.
 */
using System;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.UserReporting.Sql
{
    public static class UserReportTables
    {
        private static readonly DbColumn[] UserTableColumns = {
            DbColumn.Create<int>("UserId"),
            DbColumn.Create<string>("UserKey"),
            DbColumn.Create<string>("Username"),
            DbColumn.Create<string>("DisplayName"),
            DbColumn.Create<string>("Name"),
            DbColumn.Create<DateTime>("UpdatedUtcTime"),
            DbColumn.Create<string>("Timestamp"),
            DbColumn.Create<string>("Other"),
        };

        public static DbTable UserTable(string tablePrefix)
        {
            return DbTable.Create(tablePrefix + "User", UserTableColumns);
        }
    }
}
