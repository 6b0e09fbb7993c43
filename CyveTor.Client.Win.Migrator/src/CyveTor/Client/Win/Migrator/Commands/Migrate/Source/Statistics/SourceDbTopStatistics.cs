using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A TopAspects row; the aggregate reader fills tag, category, duration and latest date.
    /// </summary>
    public class SourceDbTopStatistics
    {
        public string TagKey { get; set; }
        public string Colors { get; set; }
        public string Tag1 { get; set; }
        public string Tag2 { get; set; }
        public string Tag3 { get; set; }
        public string TagName { get; set; }
        public string CategoryName { get; set; }
        public double Duration { get; set; }
        public DateTime LatestDate { get; set; }
    }
}
