namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// Tags with their note, as the old database stored the last used ones.
    /// </summary>
    public class SourceTagNoteCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
