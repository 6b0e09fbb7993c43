using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;

namespace CyveTor.Client.Synchronization
{
    /// <summary>
    /// Interface for providing custom filters for timeline changes when pulling from server.
    /// </summary>
    public interface ITimelineSynchronizerMaxChangeIdFilterProvider
    {
        /// <summary>
        /// Returns the max change ID to use for pulling, based on the given changes.
        /// </summary>
        /// <param name="changes">Array of changes to filter</param>
        /// <param name="stop">Whether to stop pulling after this batch</param>
        /// <returns>Max change ID to use</returns>
        RandomSequence GetMaxChangeId(Change[] changes, out bool stop);
    }
}
