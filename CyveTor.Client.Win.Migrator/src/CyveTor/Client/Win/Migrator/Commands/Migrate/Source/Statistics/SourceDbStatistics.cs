namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A user-made _Statistics row.
    /// </summary>
    public class SourceDbStatistics
    {
        public string Name { get; set; }
        /// <summary>
        /// These list and filter columns stay as unparsed text, exactly as read.
        /// </summary>
        public string GroupIds { get; set; }
        public string FilterKeys { get; set; }
        public string FilterExcludedKeys { get; set; }
        public string Timespans { get; set; }
        public string Description { get; set; }
        public string Colors { get; set; }
        public int Grouping { get; set; }
        public int SortOrder { get; set; }
        public bool HideAllFilters { get; set; }
        public bool DayFirst { get; set; }
        /// <summary>
        /// PremadeStatus alone is nullable, so a NULL here stays distinct from 0.
        /// </summary>
        public int? PremadeStatus { get; set; }
        public bool HighlightWhatsHappening { get; set; }
        public bool Backwards { get; set; }
    }
}
