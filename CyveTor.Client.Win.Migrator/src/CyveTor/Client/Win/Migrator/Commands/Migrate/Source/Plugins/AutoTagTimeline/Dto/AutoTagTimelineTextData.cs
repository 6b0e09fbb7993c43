
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public class AutoTagTimelineTextData
    {
        public string Name { get; set; }
        public string TagFilter { get; set; }
        public string Delimiter { get; set; }
        /// <summary>
        /// Every setting is nullable, so a member missing from the stored text stays null instead
        /// of taking a default.
        /// </summary>
        public int? FilterOptions { get; set; }
        public bool? HighlightActivities { get; set; }
        public int? HighlightActivitiesColorRed { get; set; }
        public int? HighlightActivitiesColorBlue { get; set; }
        public int? HighlightActivitiesColorGreen { get; set; }
        public bool? HighlightGaps { get; set; }
    }
}
