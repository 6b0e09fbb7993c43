using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Reporting.CategoryReporting;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;
using Shared.Storage.Reporting.UserReporting;

namespace Shared.Storage.Reporting.ActivityReport
{
	/// <summary>
	/// Reports are addressed by timeline publish key. In SqlActivityReportDatabase the entity, user
	/// and category report databases share its database and report name.
	/// </summary>
	public interface IActivityReportDatabase
	{
		IEntityReportDatabase EntityReportDatabase { get; }

		IUserReportDatabase UserReportDatabase { get; }

		ICategoryReportDatabase CategoryReportDatabase { get; }

		Task<Report> GetReportAsync(string timelinePublishKey, CancellationToken cancellationToken);

		Task<Report> UpdateReportAsync(ActivityReportUpdate update, CancellationToken cancellationToken);

		Task DeleteReportAsync(string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken);

		/// <summary>
		/// Removes each report marked for deletion together with its entity, activity and hour
		/// rows.
		/// </summary>
		Task CollectGarbageAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Returns an empty array when the timeline has no report, and duplicate ids are read once.
		/// </summary>
		Task<ActivityReportActivity[]> GetActivitiesAsync(string timelinePublishKey, int[] activityIds, CancellationToken cancellationToken);

		Task<ActivityReportCommonGroup[]> GetCommonGroupsAsync(ReportGroupType groupType, IEnumerable<string> keys, CancellationToken cancellationToken);

		Task<QueryTimeRow[]> GetQueryTimesAsync(string[] timelinePublishKeys, int[] commonIds, Date fromDate, Date toDate, int[] hoursOfDay, DayOfWeek[] daysOfWeek,
			int shiftDayStart, QueryTimeColumn returnColumn, CancellationToken cancellationToken);

		Task<double> GetGroupTotalHoursAsync(string[] timelinePublishKeys, ReportGroupType reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
			DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart, CancellationToken cancellationToken);

		Task<Dictionary<int, double>> GetTopGroupsTotalHoursByKeyAsync(string[] timelinePublishKeys, ReportGroupType reportGroupType, int? maxResultCount,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart, CancellationToken cancellationToken);

		Task<Dictionary<ActivityReportCommonKey, int>> GetCommonGroupIdsAsync(IEnumerable<ActivityReportCommonKey> commonKeys, CancellationToken cancellationToken);

		Task<Dictionary<ActivityReportCommonKey, int>> GetCommonGroupListIdsAsync(IEnumerable<ActivityReportCommonKey> commonKeys, CancellationToken cancellationToken);

		Task<Dictionary<string, int>> GetTotalSecondsByTimelinePublishKeysAsync(string[] timelinePublishKeys, int[] commonGroupIds, ReportGroupType reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart, CancellationToken cancellationToken);

		Task<TimelineHourDbView[]> GetTotalSecondsByTimelineHourAsync(string[] timelinePublishKeys, int[] commonGroupIds, ReportGroupType reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, CancellationToken cancellationToken);

		Task<TimelineDayDbView[]> GetTotalSecondsByGroupDayAsync(string[] timelinePublishKeys, int[] commonGroupIds, ReportGroupType reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek, int[] hoursOfDay, int shiftDayStart,
			CancellationToken cancellationToken);
	}
}
