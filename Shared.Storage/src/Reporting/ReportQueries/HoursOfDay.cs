/*
 * Builds the hour-of-day filter for a from/to range, wrapping past midnight when from exceeds to;
 * the full 0 to 23 range returns null, the unfiltered value for IHourOfDayQuery.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace Shared.Storage.Reporting.ReportQueries
{
	public static class HoursOfDay
	{
		public static int[] Get(int fromHourOfDay, int toHourOfDay)
		{
			if (fromHourOfDay < 0 || fromHourOfDay > 23)
			{
				throw new ArgumentOutOfRangeException("fromHourOfDay", "Invalid from hour of day: " + fromHourOfDay);
			}

			if (toHourOfDay < 0 || toHourOfDay > 23)
			{
				throw new ArgumentOutOfRangeException("toHourOfDay", "Invalid from to of day: " + toHourOfDay);
			}

			if (fromHourOfDay == 0 && toHourOfDay == 23)
			{
				return null;
			}

			// A wrapping range such as 22 to 2 joins 22 up to 23 with 0 up to 2.
			return fromHourOfDay <= toHourOfDay 
					? fromHourOfDay.Through(toHourOfDay).ToArray()
					: fromHourOfDay.Through(23).Concat(0.Through(toHourOfDay)).ToArray();
		}
	}
}
