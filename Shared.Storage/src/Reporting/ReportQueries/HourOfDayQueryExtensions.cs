/*
 * Tests an hour against an IHourOfDayQuery's hour filter and validates that filter: null means
 * every hour matches, while an empty array or any value outside 0 to 23 throws.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace Shared.Storage.Reporting.ReportQueries
{
	public static class HourOfDayQueryExtensions
	{
		public static bool IsWithinHourOfDay(this IHourOfDayQuery query, Oblatix.CyveTor.Shared.Hour hour)
		{
			return query.HoursOfDay == null || Array.IndexOf(query.HoursOfDay, hour.HourOfDay) != -1;
		}

		public static void AssertHourOfDay(this IHourOfDayQuery query)
		{
			if (query.HoursOfDay != null && query.HoursOfDay.Length == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(query), "HoursOfDay cannot be empty");
			}

			// Casting to int? lets FirstOrDefault return null when all hours are valid, so a real
			// hour 0 stays distinct from no match.
			var invalidHoursOfDay = query.HoursOfDay?.Cast<int?>().FirstOrDefault(h => h < 0 || h > 23);
			if (invalidHoursOfDay != null)
			{
				throw new ArgumentOutOfRangeException(nameof(query), "Invalid hour of day: " + invalidHoursOfDay);
			}
		}
	}
}
