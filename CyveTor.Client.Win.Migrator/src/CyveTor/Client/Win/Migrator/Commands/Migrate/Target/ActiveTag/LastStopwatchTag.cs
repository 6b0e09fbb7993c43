/*
 * Stores the last stopwatch tags and notes, adding nothing to TagNoteCombination.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class LastStopwatchTag : TagNoteCombination
	{
		public LastStopwatchTag (string[] tags, string notes) : base (tags, notes)
		{
		}
	}
}
