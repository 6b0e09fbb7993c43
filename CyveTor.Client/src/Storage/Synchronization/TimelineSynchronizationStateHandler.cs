using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// Holds the last synchronized server state of one timeline of one server for as long as the program runs.
	/// </summary>
	public class TimelineSynchronizationStateHandler : ITimelineSynchronizationStateHandler
	{
		private TimelineSynchronizationState _state;

		public TimelineSynchronizationState GetState() => _state;

		public Task SetStateAsync(TimelineSynchronizationState remoteState, CancellationToken cancellationToken)
		{
			_state = remoteState;
			return Task.CompletedTask;
		}
	}
}
