using System;

namespace Oblatix.CyveTor.Plugins
{
    /// <summary>
    /// CyveTor's integer date format: the number of days since 1 January 1970; day n + 1 is the day after day n.
    /// </summary>
    public static class CyveTorDateExtensions
    {
        private static readonly DateTime FirstDay = new DateTime(1970, 1, 1);

        /// <summary>
        /// The local midnight that starts the day.
        /// </summary>
        public static DateTime ToDate(this int date)
        {
            return DateTime.SpecifyKind(FirstDay.AddDays(date), DateTimeKind.Local);
        }

        public static int ToCyveTorDate(this DateTime date)
        {
            return (int)(date.Date - FirstDay).TotalDays;
        }
    }
}
