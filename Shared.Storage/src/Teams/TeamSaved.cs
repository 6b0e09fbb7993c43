namespace Shared.Storage.Teams
{
	/// <summary>
	/// A team before and after a save; Before is null for a new team, After for a deleted one.
	/// </summary>
	public class TeamSaved
	{
		public Team Before { get; }

		public Team After { get; }

		public TeamSaved(Team before, Team after)
		{
			Before = before;
			After = after;
		}
	}
}
