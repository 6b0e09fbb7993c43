using System;

namespace Shared.Storage.Reporting.ReportQueries
{
	public interface IDayOfWeekQuery
	{
		/// <summary>
		/// Null for all days.
		/// </summary>
		DayOfWeek[] DaysOfWeek { get; }
	}
}
