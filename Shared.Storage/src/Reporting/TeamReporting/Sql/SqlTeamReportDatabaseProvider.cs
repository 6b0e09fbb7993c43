using System;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.TeamReporting.Sql
{
    /// <summary>
    /// The team report's table, one row per ReportTeam; Members and Other are JSON.
    /// </summary>
    public class SqlTeamReportDatabaseProvider
    {
        public DbTable TeamTable { get; }

        public SqlTeamReportDatabaseProvider(string tablePrefix)
        {
            TeamTable = DbTable.Create(tablePrefix + "Team",
                DbColumn.Create<int>("TeamId"),
                DbColumn.Create<string>("Name"),
                DbColumn.Create<string>("Members"),
                DbColumn.Create<DateTime>("UpdatedUtcTime"),
                DbColumn.Create<string>("Timestamp"),
                DbColumn.Create<string>("Other"));
        }
    }
}
