using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A GroupStatisticsGroup row (a group in the statistics tree); the aggregate reader fills tag, category and dates.
    /// </summary>
    public class SourceDbGroupStatisticsGroup
    {
        public string GroupKey { get; set; }
        public string ParentGroupKey { get; set; }
        public int TreeLevel { get; set; }
        public string TagName { get; set; }
        public string CategoryName { get; set; }
        public DateTime FirstDate { get; set; }
        public DateTime LatestDate { get; set; }
    }
}
