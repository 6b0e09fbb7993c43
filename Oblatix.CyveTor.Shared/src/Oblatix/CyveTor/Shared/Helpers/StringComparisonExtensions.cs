using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringComparisonExtensions
    {
        /// <summary>
        /// Two nulls are equal; null and any string differ.
        /// </summary>
        public static bool EqualInvariantIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
