/*
 * Static helpers for DateTime and DateTimeOffset: picking the earlier or later value, building an
 * offset from paired local and UTC readings, writing and reading one fixed text pattern, quoting
 * values for SQL text, and calendar arithmetic. The parse helpers first try the exact pattern that
 * FormatIso8601 writes, then fall back to a general invariant-culture parse, and both paths
 * normalize to UTC. The calendar helpers cover clipping a time span to one day, listing days
 * filtered by weekday, and finding week, month and year starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// F drops trailing zero fraction digits, and K writes the offset, so formatting and exact
        /// parsing can share this one pattern.
        /// </summary>
        private const string InternalDateTimeFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

        public static DateTime GetMinTime(DateTime time1, DateTime time2)
        {
            // Ties return time2, and the comparison looks only at ticks, not at Kind.
            return time1 < time2 ? time1 : time2;
        }

        public static DateTime GetMaxTime(DateTime time1, DateTime time2)
        {
            return time1 > time2 ? time1 : time2;
        }

        public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
        {
            // Offset is local minus UTC, so local 14:00 with UTC 12:00 gives +02:00. The
            // constructor throws if the offset is not whole minutes or lies outside ±14 hours.
            return new DateTimeOffset(localTime, localTime - utcTime);
        }

        public static string FormatIso8601(this DateTimeOffset time)
        {
            return time.ToString(InternalDateTimeFormatString, CultureInfo.InvariantCulture);
        }

        public static string ToSqlString(this DateTime time)
        {
            return ToSqlString((DateTime?)time);
        }

        public static string ToSqlString(this DateTime? time)
        {
            if (time == null)
            {
                throw new ArgumentNullException("time");
            }

            // The value is written with the invariant culture's general pattern, month/day/year
            // with 24-hour time, and wrapped in single quotes.
            return string.Format(CultureInfo.InvariantCulture, "'{0}'", time);
        }

        public static string ToSqlString(this DateTimeOffset time)
        {
            return ToSqlString((DateTimeOffset?)time);
        }

        public static string ToSqlString(this DateTimeOffset? time)
        {
            if (time == null)
            {
                throw new ArgumentNullException("time");
            }

            // Same as the DateTime form, with the offset such as +02:00 appended.
            return string.Format(CultureInfo.InvariantCulture, "'{0}'", time);
        }

        public static DateTime ParseJsonDateTime(this string time)
        {
            DateTime result;
            // AssumeUniversal treats text without an offset as UTC, and AdjustToUniversal returns
            // the result with Kind Utc.
            if (DateTime.TryParseExact(
                    time,
                    InternalDateTimeFormatString,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out result))
            {
                return result;
            }

            // Throws FormatException on text that cannot be parsed, and ArgumentNullException on
            // null.
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static DateTimeOffset ParseJsonDateTimeOffset(this string time)
        {
            DateTimeOffset result;
            if (DateTimeOffset.TryParseExact(
                    time,
                    InternalDateTimeFormatString,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out result))
            {
                return result;
            }

            // AdjustToUniversal makes the result's offset zero.
            return DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime)
        {
            DateTime dateStart = date.Date;

            var start = GetMaxTime(dateStart, startTime);

            // Clips [startTime, endTime] to the calendar day. For example, a span from 10:00 on
            // that day to 03:00 the next day gives max(00:00, 10:00) = 10:00 and min(next 00:00,
            // next 03:00) = next 00:00, so the result is 14 hours. A span that misses the day
            // gives a negative value.
            return GetMinTime(dateStart.AddDays(1), endTime) - start;
        }

        public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek)
        {
            DateTime endDate = end.Date;
            // Both ends are inclusive and compared by date only. A null filter yields every day
            // and an empty array yields none.
            for (var i = start.Date; i <= endDate; i = i.AddDays(1))
            {
                if (daysOfWeek == null || daysOfWeek.Contains(i.DayOfWeek))
                {
                    yield return i;
                }
            }
        }

        public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek)
        {
            if (firstDayOfWeek == date.DayOfWeek)
            {
                return date.Date;
            }

            int days;
            if (firstDayOfWeek > date.DayOfWeek)
            {
                // For example, with Monday (1) as the first day and a Sunday (0) date, 7 - 1 = 6,
                // so the result steps back six days.
                days = 7 - ((int)firstDayOfWeek - (int)date.DayOfWeek);
            }
            else
            {
                days = (int)date.DayOfWeek - (int)firstDayOfWeek;
            }

            return date.AddDays(-days).Date;
        }

        public static DateTime GetMonthFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date)
        {
            // The new DateTime has Unspecified kind, so the implicit conversion takes the
            // machine's local offset, not the offset of date.
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetYearFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }
    }
}
