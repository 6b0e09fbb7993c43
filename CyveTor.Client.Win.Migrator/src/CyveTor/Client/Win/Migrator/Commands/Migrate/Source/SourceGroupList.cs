namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The GroupList row's other columns.
    /// </summary>
    public partial class SourceGroupList
    {
        public int Id => GroupListId;
        public int TimelineId { get; internal set; }
        public string SyncId { get; internal set; }
    }
}
