/*
 * Usage details query carrying optional day and hour filters, so the IDayOfWeekQuery and
 * IHourOfDayQuery extensions can validate and match it; null means unfiltered.
 */
using System;

namespace Shared.Storage.Reporting.ReportQueries.Usage
{
	public class UsageSingleGetDetailsQuery : IDayOfWeekQuery, IHourOfDayQuery
	{
		public DayOfWeek[] DaysOfWeek { get; private set; }

		public int[] HoursOfDay { get; private set; }

		public UsageSingleGetDetailsQuery(DayOfWeek[] daysOfWeek, int[] hoursOfDay)
		{
			DaysOfWeek = daysOfWeek;
			HoursOfDay = hoursOfDay;
		}
	}
}
