using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Synchronization;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// The device's side of a timeline synchronization: one timeline of the local storage.
	/// </summary>
	public interface ILocalTimelineSynchronizationDatabase : ITimelineSynchronizationDatabase
	{
		string TimelineKey { get; }

		/// <summary>
		/// The environment of this device; a timeline homed here is a master, any other a replica.
		/// </summary>
		string EnvironmentId { get; }

		/// <summary>
		/// Creates the local replica of a timeline homed elsewhere, with no changes yet.
		/// </summary>
		Task<TimelineSynchronizationState> CreateTimelineReplicaAsync(TimelineSynchronizationState remoteState, CancellationToken cancellationToken);
	}
}
