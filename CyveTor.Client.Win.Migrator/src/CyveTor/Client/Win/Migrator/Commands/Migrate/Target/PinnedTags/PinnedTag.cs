namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>
    /// A tag pinned in the tag browser.
    /// </summary>
    public class PinnedTag
    {
        public string TagKey { get; set; }
    }
}
