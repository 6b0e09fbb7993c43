/*
 * Fixed weekday and weekend sets; IsAllDaysOfWeek requires a filter to contain both sets before it
 * counts as a full week.
 */
using System;

namespace Shared.Storage.Reporting.ReportQueries
{
	public static class DaysOfWeek
	{
		public static readonly DayOfWeek[] WeekDays = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
		public static readonly DayOfWeek[] WeekendDays = { DayOfWeek.Saturday, DayOfWeek.Sunday };
	}
}
