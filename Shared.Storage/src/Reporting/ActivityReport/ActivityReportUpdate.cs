using System.Collections.Generic;

namespace Shared.Storage.Reporting.ActivityReport
{
	/// <summary>
	/// One save of an activity report: the report and entity changes, and the activities to
	/// delete, update and create. OldGroupKeys/OldGroupListKeys hold the common keys the updated
	/// groups had before, by id.
	/// </summary>
	public class ActivityReportUpdate
	{
		public ReportUpdate ReportUpdate { get; set; } = new ReportUpdate();

		public int[] DeleteActivityIds { get; set; } = new int[0];

		public ActivityReportActivity[] UpdateActivities { get; set; } = new ActivityReportActivity[0];

		public ActivityReportActivity[] CreateActivities { get; set; } = new ActivityReportActivity[0];

		public bool UpdateActivityNamesWithGroupListNames { get; set; }

		public Dictionary<int, ActivityReportCommonKey> OldGroupKeys { get; set; } = new Dictionary<int, ActivityReportCommonKey>();

		public Dictionary<int, ActivityReportCommonKey> OldGroupListKeys { get; set; } = new Dictionary<int, ActivityReportCommonKey>();
	}
}
