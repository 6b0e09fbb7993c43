namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The Folder row's other columns, with the group list the folder points at.
    /// </summary>
    public partial class SourceFolder
    {
        public int Id => FolderId;
        public string Name => DisplayName;
        public int TimelineId { get; internal set; }
        public string ParentFolderKey { get; internal set; }
        public int GroupListFlag { get; internal set; }
        public int[] GroupIds { get; internal set; }
        public int[] GroupListIds { get; internal set; }
    }
}
