/*
 * Holds the tag-and-note pair last used for a pomodoro's work phase and for its break phase.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class LastPomodoroTag
	{
		public TagNoteCombination WorkTag { get; set; }
		public TagNoteCombination BreakTag { get; set; }

		public LastPomodoroTag (TagNoteCombination workTag, TagNoteCombination breakTag)
		{
			WorkTag = workTag;
			BreakTag = breakTag;
		}
	}
}
