using System;
using System.Globalization;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Converts values read from a database row; DBNull and null count as no value.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null || value is DBNull;
        }

        public static int AsInt32(this object value)
        {
            // Null gives 0; DBNull throws InvalidCastException, so nullable columns go through
            // AsNullableInt32.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static long AsInt64(this object value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static int? AsNullableInt32(this object value)
        {
            return value.IsNull() ? (int?)null : value.AsInt32();
        }

        public static long? AsNullableInt64(this object value)
        {
            return value.IsNull() ? (long?)null : value.AsInt64();
        }

        public static byte AsByte(this object value)
        {
            // Values above 255 or below 0 throw OverflowException.
            return Convert.ToByte(value, CultureInfo.InvariantCulture);
        }

        public static bool AsBoolean(this object value)
        {
            // Non-zero numbers are true; text must be "true" or "false" in any case, and "1"
            // throws.
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static bool? AsNullableBoolean(this object value)
        {
            return value.IsNull() ? (bool?)null : value.AsBoolean();
        }

        public static string AsString(this object value)
        {
            // No value gives null, not an empty string.
            return value.IsNull() ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text values are read as ISO 8601, the form SQLite stores dates in.
        /// </summary>
        public static DateTime AsDateTime(this object value)
        {
            return value is string text
                ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public static DateTime AsUtcDateTime(this object value)
        {
            // Changes only Kind; the clock value stays as read.
            return DateTime.SpecifyKind(value.AsDateTime(), DateTimeKind.Utc);
        }

        public static byte[] AsByteArray(this object value)
        {
            // Anything but a byte array or no value throws InvalidCastException.
            return value.IsNull() ? null : (byte[])value;
        }
    }
}
