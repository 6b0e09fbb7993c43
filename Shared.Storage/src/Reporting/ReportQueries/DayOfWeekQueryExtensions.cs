/*
 * Extension methods that validate an IDayOfWeekQuery's day filter and test dates or hours against
 * it; a null DaysOfWeek array means unfiltered, so every day matches, while an empty array is
 * rejected.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;

namespace Shared.Storage.Reporting.ReportQueries
{
	public static class DayOfWeekQueryExtensions
	{
		public static void AssertDaysOfWeek(this IDayOfWeekQuery query)
		{
			if (query.DaysOfWeek != null && query.DaysOfWeek.Length == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(query), "DaysOfWeek cannot be empty");
			}
		}

		public static bool IsWithinDayOfWeek(this IDayOfWeekQuery query, Hour hour, int shiftDayStart)
		{
			// Shifts the hour back by shiftDayStart before taking its date, so the day test uses
			// the shift day rather than the calendar day.
			return IsWithinDayOfWeek(query, (hour - shiftDayStart).Date);
		}

		public static bool IsWithinDayOfWeek(this IDayOfWeekQuery query, Date day)
		{
			return query.DaysOfWeek == null || Array.IndexOf(query.DaysOfWeek, day.DayOfWeek) != -1;
		}

		public static bool IsAllDaysOfWeek(this IDayOfWeekQuery query)
		{
			return query.DaysOfWeek == null || (DaysOfWeek.WeekDays.All(wd => query.DaysOfWeek.Contains(wd)) && DaysOfWeek.WeekendDays.All(wd => query.DaysOfWeek.Contains(wd)));
		}
	}
}
