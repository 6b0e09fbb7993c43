using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Synchronization
{
	/// <summary>
	/// The server's side of a timeline synchronization.
	/// </summary>
	public interface IRemoteTimelineSynchronizationDatabase : ITimelineSynchronizationDatabase
	{
		/// <summary>
		/// The server's own writable timeline of this schema, or null.
		/// </summary>
		Task<TimelineSynchronizationState> GetServerTimelineStateAsync(string schemaName, CancellationToken cancellationToken);
	}
}
