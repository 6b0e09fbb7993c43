namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The old database's tag store, handed to the readers of settings servers.
    /// </summary>
    public interface ISourceTagStore
    {
    }

    public class SourceTagStore : ISourceTagStore
    {
    }
}
