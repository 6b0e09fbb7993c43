namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target
{
    /// <summary>
    /// The parts of a timesheet date formula that name a timeline: by id, by key or by name.
    /// </summary>
    public static class FormulaService
    {
        public const string TimelineId = "timeline-id:";
        public const string TimelineKey = "timeline-key:";
        public const string TimelineName = "timeline-name:";
        public const string Separator = ":";
        public const string KeyTimelineType = "Key";
        public const string NamedTimelineType = "Named";
    }
}
