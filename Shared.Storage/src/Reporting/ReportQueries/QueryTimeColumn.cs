using System;

namespace Shared.Storage.Reporting.ReportQueries
{
	/// <summary>
	/// What query times are grouped by besides the common group: the timeline, the hour of the
	/// day or a period.
	/// </summary>
	public abstract class QueryTimeColumn
	{
		public class TimelinePublishKey : QueryTimeColumn
		{
		}

		public class HourOfDay : QueryTimeColumn
		{
			public int ShiftDayStart { get; }

			public HourOfDay(int shiftDayStart)
			{
				ShiftDayStart = shiftDayStart;
			}
		}

		public class Date : QueryTimeColumn
		{
			public GroupByTime DateType { get; }

			public DayOfWeek FirstDayOfWeek { get; }

			public int ShiftDayStart { get; }

			public Date(GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart)
			{
				DateType = dateType;
				FirstDayOfWeek = firstDayOfWeek;
				ShiftDayStart = shiftDayStart;
			}
		}
	}
}
