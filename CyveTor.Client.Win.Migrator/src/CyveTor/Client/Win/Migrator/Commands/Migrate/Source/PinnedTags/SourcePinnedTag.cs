namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// A pin records only the tag's key.
    /// </summary>
    public class SourcePinnedTag
    {
        public string TagKey { get; set; }
    }
}
