using System.Threading;
using System.Threading.Tasks;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Synchronization
{
	/// <summary>
	/// One side of a timeline synchronization: timelines by key, each with a public change log that
	/// grows only by appending after the last change id the writer expects.
	/// </summary>
	public interface ITimelineSynchronizationDatabase
	{
		Task<TimelineSynchronizationState> CreateTimelineMasterAsync(string timelineKey, string name, ChangeLogSchemaType schemaType, bool isReadOnly,
			bool overwriteIfExists, CancellationToken cancellationToken);

		/// <summary>
		/// Null when the timeline is not there.
		/// </summary>
		Task<TimelineSynchronizationState> GetTimelineStateAsync(string timelineKey, CancellationToken cancellationToken);

		/// <summary>
		/// The public changes after afterChangeId (from the start when null), at most maxChangeCount.
		/// </summary>
		Task<TimelineSynchroniationChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence afterChangeId, int maxChangeCount,
			CancellationToken cancellationToken);

		Task<TimelineSynchronizationState> AddPublicChangesAsync(string timelineKey, ChangeLogSchemaType schemaType, string expectedEnvironmentId,
			RandomSequence expectedLastChangeId, Change[] changes, string publicChangeLogLockKey, CancellationToken cancellationToken);

		Task DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken);

		Task UnlockPublicIfLockedAsync(string timelineKey, string lockKey, CancellationToken cancellationToken);
	}
}
