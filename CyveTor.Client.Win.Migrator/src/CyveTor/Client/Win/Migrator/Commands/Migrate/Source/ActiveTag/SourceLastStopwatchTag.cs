namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// Adds nothing to SourceTagNoteCombination; it only gives the stopwatch's last tag its own
    /// type.
    /// </summary>
    public class SourceLastStopwatchTag : SourceTagNoteCombination
    {
    }
}
