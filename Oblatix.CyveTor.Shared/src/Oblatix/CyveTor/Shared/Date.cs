using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// One calendar day: the time cut to midnight.
    /// </summary>
    public struct Date : IEquatable<Date>
    {
        public DateTime StartDateTime { get; }

        public Date(DateTime dateTime)
        {
            // DateTime.Date keeps Kind; equality below compares ticks only, so Kind never counts.
            StartDateTime = dateTime.Date;
        }

        public DayOfWeek DayOfWeek => StartDateTime.DayOfWeek;

        /// <summary>
        /// Negative days move back.
        /// </summary>
        public Date AddDays(int days) => new Date(StartDateTime.AddDays(days));

        public bool Equals(Date other) => StartDateTime == other.StartDateTime;

        public override bool Equals(object obj) => obj is Date other && Equals(other);

        public override int GetHashCode() => StartDateTime.GetHashCode();

        public override string ToString() => StartDateTime.ToString("yyyy-MM-dd");
    }
}
