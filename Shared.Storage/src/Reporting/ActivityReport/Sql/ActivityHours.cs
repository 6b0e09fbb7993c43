using System;
using System.Collections.Generic;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	public static class ActivityHours
	{
		/// <summary>
		/// The starts of the clock hours a span covers: from the hour of the start to the hour of
		/// one second before the end, e.g. 10:15-11:00 gives 10:00, and 23:30-00:30 gives 23:00
		/// and 00:00 of the next day. A span ending at or before its start gives the start hour.
		/// </summary>
		public static IEnumerable<DateTime> Get(DateTime start, DateTime end)
		{
			var hour = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
			var last = end > start ? end.AddSeconds(-1) : start;
			do
			{
				yield return hour;
				hour = hour.AddHours(1);
			} while (hour <= last);
		}
	}
}
