namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// Keeps separate tag and note combinations for the work phase and the break phase.
    /// </summary>
    public class SourceLastPomodoroTag
    {
        public SourceTagNoteCombination WorkTag { get; set; }
        public SourceTagNoteCombination BreakTag { get; set; }
    }
}
