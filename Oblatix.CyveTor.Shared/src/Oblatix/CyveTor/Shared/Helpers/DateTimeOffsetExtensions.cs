using System;
using System.Globalization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Round-trip ISO 8601 with the offset, e.g. 2024-05-01T10:00:00.0000000+02:00.
        /// </summary>
        public static string FormatIso8601(this DateTimeOffset time)
        {
            return time.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
