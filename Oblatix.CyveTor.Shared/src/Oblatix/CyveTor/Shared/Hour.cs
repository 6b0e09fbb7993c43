using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// One clock hour: the time cut to the start of its hour.
    /// </summary>
    public struct Hour : IEquatable<Hour>
    {
        public DateTime StartDateTime { get; }

        public Hour(DateTime dateTime)
        {
            // Drops minutes, seconds and fractions and keeps Kind: 14:37:12.5 becomes 14:00.
            StartDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
        }

        public int HourOfDay => StartDateTime.Hour;

        public Date Date => new Date(StartDateTime);

        public static Hour operator -(Hour hour, int hours)
        {
            // 10:00 minus 3 gives 07:00; a negative count moves forward.
            return new Hour(hour.StartDateTime.AddHours(-hours));
        }

        /// <summary>
        /// Ticks only; Kind is not compared.
        /// </summary>
        public bool Equals(Hour other) => StartDateTime == other.StartDateTime;

        public override bool Equals(object obj) => obj is Hour other && Equals(other);

        public override int GetHashCode() => StartDateTime.GetHashCode();

        public override string ToString() => StartDateTime.ToString("yyyy-MM-dd HH:00");
    }
}
