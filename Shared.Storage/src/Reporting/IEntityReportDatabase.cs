using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Reporting
{
    public interface IEntityReportDatabase
    {
        /// <summary>
        /// Deleting takes the report's timestamp together with its publish key.
        /// </summary>
        Task DeleteReportAsync(string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken);

        Task<Report[]> GetReportsAsync(CancellationToken cancellationToken);

        Task<Report> GetReportAsync(string timelinePublishKey, CancellationToken cancellationToken);

        Task<ReportTimeline> GetTimelineAsync(Report report, CancellationToken cancellationToken);

        Task<ReportFolder[]> GetFoldersAsync(string timelinePublishKey, int[] folderIds, CancellationToken cancellationToken);

        Task<ReportGroup[]> GetGroupsAsync(string timelinePublishKey, CancellationToken cancellationToken);

        Task<ReportGroup[]> GetGroupsAsync(string timelinePublishKey, int[] groupIds, CancellationToken cancellationToken);

        /// <summary>
        /// The SQL provider filters groups by key hash parameters, so keys are matched through
        /// their hashes.
        /// </summary>
        Task<ReportGroup[]> GetGroupsAsync(string timelinePublishKey, string[] groupKeys, CancellationToken cancellationToken);

        Task<ReportGroup[]> GetGroupsByFolderIdsAsync(string timelinePublishKey, int[] folderIds, CancellationToken cancellationToken);

        Task<ReportGroupList[]> GetGroupListsAsync(string timelinePublishKey, CancellationToken cancellationToken);

        Task<ReportGroupList[]> GetGroupListsAsync(string timelinePublishKey, int[] groupListIds, CancellationToken cancellationToken);

        Task<ReportGroupList[]> GetGroupListsAsync(string timelinePublishKey, string[] groupListKeys, CancellationToken cancellationToken);

        Task<ReportGroupList[]> GetGroupListsContainingGroupIdsAsync(string timelinePublishKey, int[] groupIds, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the report's int id, while every other method here takes the timeline publish key.
        /// </summary>
        Task CollectGarbageAsync(int reportId, CancellationToken cancellationToken);
    }
}
