using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal comparison ignoring case; two nulls are equal.
        /// </summary>
        public static bool EqualsIgnoringCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Upper-cases the first letter and each letter after a separator ('_', '-', '.', ' '), dropping the
        /// separators: "environmentId" gives "EnvironmentId", "device_name" gives "DeviceName".
        /// </summary>
        public static string ToPascalCase(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            var result = new System.Text.StringBuilder(value.Length);
            var upper = true;
            foreach (var c in value)
            {
                if (c == '_' || c == '-' || c == '.' || c == ' ')
                {
                    upper = true;
                    continue;
                }

                result.Append(upper ? char.ToUpperInvariant(c) : c);
                upper = false;
            }
            return result.ToString();
        }
    }
}
