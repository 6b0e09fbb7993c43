/*
 * Time slice of an activity that carries group references, an active flag and an offset-based
 * range, implementing the activity-with-time interface over its own type.
 */
using System;
using Oblatix.CyveTor.Shared.Helpers.ActivityWithTime;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActivityReportActivityTime : IActivityWithTime<ActivityReportActivityTime>
	{
		public int? GroupId { get; set; }

		public int? CommonGroupId { get; set; }

		public bool IsActive { get; set; }

		public DateTimeOffset StartTime { get; set; }

		public DateTimeOffset EndTime { get; set; }


		public ActivityReportActivityTime(int? groupId, int? commonGroupId, bool isActive, DateTimeOffset startTime, DateTimeOffset endTime)
		{
			GroupId       = groupId;
			CommonGroupId = commonGroupId;
			IsActive      = isActive;
			StartTime     = startTime;
			EndTime       = endTime;
		}

		/// <summary>
		/// Returns a new instance with the same five values, so later changes to the copy's
		/// settable properties leave the original untouched.
		/// </summary>
		public ActivityReportActivityTime Clone()
		{
			return new ActivityReportActivityTime(GroupId, CommonGroupId, IsActive, StartTime, EndTime);
		}
	}
}
