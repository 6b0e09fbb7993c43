using System;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.EnvironmentReporting.Sql
{
    /// <summary>
    /// The environment report's table.
    /// </summary>
    public class SqlEnvironmentReportDatabaseProvider
    {
        public DbTable EnvironmentTable { get; }

        public SqlEnvironmentReportDatabaseProvider(string tablePrefix)
        {
            // The name is the prefix plus Environment. EnvironmentId is a string key, unlike the
            // int CategoryId.
            EnvironmentTable = DbTable.Create(tablePrefix + "Environment",
                DbColumn.Create<string>("EnvironmentId"),
                DbColumn.Create<string>("Name"),
                DbColumn.Create<DateTime>("UpdatedUtcTime"),
                DbColumn.Create<string>("Timestamp"),
                DbColumn.Create<string>("Other"));
        }
    }
}
