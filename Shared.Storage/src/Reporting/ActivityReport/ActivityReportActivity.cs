/*
 * Mutable data holder for one activity in an activity report, covering its group references,
 * flags, offset-based time range and change id, with any further fields held in an ExpandoObject.
 * A companion type attaches a timeline publish key to an activity.
 */
using System;
using System.Dynamic;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActivityReportActivityWithTimelinePublishKey
	{
		public string TimelinePublishKey { get; set; }
		public ActivityReportActivity ActivityReportActivity { get; set; }
	}

	public class ActivityReportActivity
	{
		public int ActivityId { get; set; }

		public string Name { get; set; }

		public int? GroupId { get; set; }

		public int? CommonGroupId { get; set; }

		public int? GroupListId { get; set; }

		public int? CommonGroupListId { get; set; }

		public bool? IsActive { get; set; }

		public bool? IsBillable { get; set; }

		public DateTimeOffset StartTime { get; set; }

		public DateTimeOffset EndTime { get; set; }

		public string Notes { get; set; }

		public int? RelatedActivityId { get; set; }

		public string SourceId { get; set; }


		public RandomSequence CurrentChangeId { get; set; }

		public ExpandoObject Other { get; set; }
	}
}
