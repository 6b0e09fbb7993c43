namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The Measurement row's other columns, with the groups of its group list.
    /// </summary>
    public partial class SourceActivity
    {
        public int Id => ActivityId;
        public int TimelineId { get; internal set; }
        public long ModificationIndex { get; internal set; }
        public int[] GroupIds { get; internal set; }
        public int[] GroupListIds { get; internal set; }
    }
}
