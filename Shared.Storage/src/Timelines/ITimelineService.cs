using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Timelines
{
    public interface ITimelineService
    {
        /// <summary>
        /// Appends the changes to the timeline's change log and returns the timeline with the
        /// new state. Throws DBConcurrencyException when the change log has moved past the
        /// timeline's last change.
        /// </summary>
        Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, int? userId, SystemEnvironment environment,
            bool forceCreateRootFolder, CancellationToken cancellationToken);

        /// <summary>
        /// The changes of the timeline with the given ids, in change-log order.
        /// </summary>
        Task<TimelineChanges> GetChangesAsync(string timelineKey, RandomSequence[] changeIds, CancellationToken cancellationToken);
    }
}
