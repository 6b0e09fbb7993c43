using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;

namespace Shared.Storage.Reporting.CommonQueries
{
	public class CommonReportingQueries
	{
		/// <summary>
		/// The hour ranges of the days fromDate to toDate (both included), each day starting
		/// shiftDayStart hours after midnight: one range for the whole period, or one per day when
		/// splitByDays.
		/// </summary>
		public Dictionary<TableHourQueryKey, TableHourQuery[]> GetHourQueryByTable(Date fromDate, Date toDate, bool splitByDays, int shiftDayStart)
		{
			var queries = splitByDays
				? 0.Through((int)(toDate.StartDateTime - fromDate.StartDateTime).TotalDays)
					.Select(d => fromDate.AddDays(d))
					.Select(d => new TableHourQuery(new Hour(d.StartDateTime.AddHours(shiftDayStart)), new Hour(d.AddDays(1).StartDateTime.AddHours(shiftDayStart))))
					.ToArray()
				: new[] { new TableHourQuery(new Hour(fromDate.StartDateTime.AddHours(shiftDayStart)), new Hour(toDate.AddDays(1).StartDateTime.AddHours(shiftDayStart))) };

			return new Dictionary<TableHourQueryKey, TableHourQuery[]> { { TableHourQueryKey.ActivityByHour, queries } };
		}
	}
}
