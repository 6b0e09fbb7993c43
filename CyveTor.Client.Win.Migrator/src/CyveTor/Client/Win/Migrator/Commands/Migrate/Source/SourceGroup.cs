namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The Group row's other columns, with the tag keys of its GroupAspects rows.
    /// </summary>
    public partial class SourceGroup
    {
        public int Id => GroupId;
        public string Name => DisplayName;
        public string Description { get; internal set; }
        public string[] TagKeys { get; internal set; }
        public string LegacyTagNames { get; internal set; }
        public string Colors { get; internal set; }
    }
}
