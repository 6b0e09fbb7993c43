using CyveTor.Client.Storage.Synchronization;

namespace CyveTor.Client
{
	/// <summary>
	/// Pairs a synchronization state with the changes read for it.
	/// </summary>
	public class TimelineSynchroniationChanges
	{
		public TimelineSynchronizationState TimelineSynchronizationState { get; }
		public global::Shared.Storage.Timelines.ChangeLogs.Change[] Changes { get; }

		public TimelineSynchroniationChanges(TimelineSynchronizationState timelineSynchronizationState, global::Shared.Storage.Timelines.ChangeLogs.Change[] changes)
		{
			TimelineSynchronizationState = timelineSynchronizationState;
			Changes = changes;
		}
	}
}
