using System;
using System.Linq;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.Helpers
{
	public static class DayOfWeekArrayExtensions
	{
		/// <summary>
		/// True for null (no filter) and for a set holding all seven days.
		/// </summary>
		public static bool IsAllDaysOfWeek(this DayOfWeek[] daysOfWeek)
		{
			return daysOfWeek == null || (DaysOfWeek.WeekDays.All(wd => daysOfWeek.Contains(wd)) && DaysOfWeek.WeekendDays.All(wd => daysOfWeek.Contains(wd)));
		}
	}
}
