/*
 * Holds a tag array and a notes string that can't be reassigned after construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class TagNoteCombination
	{
		private readonly string[] tags;
		private readonly string notes;

		public string[] Tags { get { return tags; } }
		public string Notes { get { return notes; } }

		public TagNoteCombination(string[] tags, string notes)
		{
			// The array reference is kept as given, so later changes the caller makes to its
			// elements show through Tags.
			this.tags = tags;
			this.notes = notes;
		}
	}
}
