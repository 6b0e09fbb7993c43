namespace Shared.Storage.Reporting
{
    /// <summary>
    /// The changes of one report save: the report's new subscription position, read from the
    /// timeline, and its entity rows to create, update and delete. Timestamp is the report's
    /// current version, null for a new report. A null Timeline leaves the timeline row as it is.
    /// </summary>
    public class ReportUpdate
    {
        public string SubscriptionKey { get; set; }
        public string TimelineKey { get; set; }
        public string TimelinePublishKey { get; set; }
        public RandomSequence SubscriptionPosition { get; set; }
        public RandomSequence Timestamp { get; set; }

        public ReportTimeline Timeline { get; set; }

        public ReportFolder[] CreateFolders { get; set; } = new ReportFolder[0];
        public ReportFolder[] UpdateFolders { get; set; } = new ReportFolder[0];
        public int[] DeleteFolderIds { get; set; } = new int[0];

        public ReportGroup[] CreateGroups { get; set; } = new ReportGroup[0];
        public ReportGroup[] UpdateGroups { get; set; } = new ReportGroup[0];
        public int[] DeleteGroupIds { get; set; } = new int[0];

        public ReportGroupList[] CreateGroupLists { get; set; } = new ReportGroupList[0];
        public ReportGroupList[] UpdateGroupLists { get; set; } = new ReportGroupList[0];
        public int[] DeleteGroupListIds { get; set; } = new int[0];

        public ReportEntityCache EntityCache { get; set; } = new ReportEntityCache();
    }
}
