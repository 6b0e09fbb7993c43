/*
 * Pairs a timeline synchronization state with its array of changes; both are set once in the
 * constructor and are read-only afterwards.
 */
using CyveTor.Client.Storage.Synchronization;
using Shared.Storage.Timelines.ChangeLogs;

namespace CyveTor.Client
{
	public class TimelineSynchroniationChanges
	{
		public TimelineSynchronizationState TimelineSynchronizationState { get; }
		public Change[] Changes { get; }

		public TimelineSynchroniationChanges(TimelineSynchronizationState timelineSynchronizationState, Change[] changes)
		{
			TimelineSynchronizationState = timelineSynchronizationState;
			Changes = changes;
		}
	}
}
