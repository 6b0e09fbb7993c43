namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A GroupAspects row (tag key, colours, the three tag columns); the aggregate reader fills tag name and duration.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        public string TagKey { get; set; }
        public string Colors { get; set; }
        public string Tag1 { get; set; }
        public string Tag2 { get; set; }
        public string Tag3 { get; set; }
        public string TagName { get; set; }
        public double Duration { get; set; }
    }
}
