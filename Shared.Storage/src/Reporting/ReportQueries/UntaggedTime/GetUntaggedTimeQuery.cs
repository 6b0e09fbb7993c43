/*
 * Plain immutable holders: GetUntaggedTimeQuery carries a date range, a shift-day start and a user
 * id, and HourInterval pairs an Hour with an integer Interval.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Intervals;

namespace Shared.Storage.Reporting.ReportQueries.UntaggedTime
{
	public class GetUntaggedTimeQuery
	{
		public Date FromDate { get; }
		public Date ToDate { get; }
		public int ShiftDayStart { get; }
		public int UserId { get; }

		public GetUntaggedTimeQuery(Date fromDate, Date toDate, int shiftDayStart, int userId)
		{
			FromDate = fromDate;
			ToDate = toDate;
			ShiftDayStart = shiftDayStart;
			UserId = userId;
		}
	}

	public class HourInterval
	{
		public Hour Hour { get; }
		public Interval<int> Interval { get; }

		public HourInterval(Hour hour, Interval<int> interval) {
			Hour = hour;
			Interval = interval;
		}
	}
}
