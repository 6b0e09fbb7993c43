namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// The settings of a server tag source, as stored in the old database.
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        public string AccountId { get; set; }
    }
}
