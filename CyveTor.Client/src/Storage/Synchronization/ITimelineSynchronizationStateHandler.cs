using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// Keeps where the server's timeline stood after the last synchronized batch.
	/// </summary>
	public interface ITimelineSynchronizationStateHandler
	{
		TimelineSynchronizationState GetState();

		Task SetStateAsync(TimelineSynchronizationState remoteState, CancellationToken cancellationToken);
	}
}
