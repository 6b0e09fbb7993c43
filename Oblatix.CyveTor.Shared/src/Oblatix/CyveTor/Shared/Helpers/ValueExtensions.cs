using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class ValueExtensions
    {
        public static bool IsAnyOf<T>(this T value, params T[] values)
        {
            // Default equality of T; a null values array throws.
            return values.Contains(value);
        }
    }
}
