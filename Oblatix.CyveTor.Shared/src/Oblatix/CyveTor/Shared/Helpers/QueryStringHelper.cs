using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class QueryStringHelper
    {
        /// <summary>
        /// Escapes a value for a query string or a form body; null gives an empty string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }
    }
}
