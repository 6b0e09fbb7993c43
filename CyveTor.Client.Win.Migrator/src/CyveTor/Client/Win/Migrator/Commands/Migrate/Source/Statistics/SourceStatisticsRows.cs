namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A report group as the statistics migration reads it: numbered in source order; its type and
    /// display order for the target (Title, Description), chart and grouping (Color, Order).
    /// </summary>
    public class SourceStatisticsGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Title { get; set; }
        public int Description { get; set; }
        public int? Color { get; set; }
        public int? Order { get; set; }
    }

    /// <summary>
    /// A report of a group: Type is its color, Title its statistics type, Settings its visibility.
    /// </summary>
    public class SourceStatistics
    {
        public int Id { get; set; }
        public int StatisticsGroupId { get; set; }
        public int? TimelineId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Title { get; set; }
        public bool Settings { get; set; }
    }

    public class SourceStatisticsTop
    {
        public int StatisticsId { get; set; }
        public int? FolderId { get; set; }
        public int Count { get; set; }
        public int ItemType { get; set; }
    }

    /// <summary>
    /// A report grouped by its groups; GroupBy is the grouping's operator.
    /// </summary>
    public class SourceGroupedStatistics
    {
        public int StatisticsId { get; set; }
        public string GroupBy { get; set; }
    }

    public class SourceGroupedStatisticsGroup
    {
        public int StatisticsId { get; set; }
        public int? GroupId { get; set; }
        public int? FolderId { get; set; }
    }
}
