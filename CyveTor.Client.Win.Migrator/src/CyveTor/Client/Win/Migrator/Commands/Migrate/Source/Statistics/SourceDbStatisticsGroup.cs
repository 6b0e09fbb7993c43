namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A user-made _statisticsGroup row: its name and the statistics it lists.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public string Name { get; set; }
        public string PremadeFolder { get; set; }
        public string Statistics { get; set; }
    }
}
