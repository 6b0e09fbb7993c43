namespace Oblatix.CyveTor.Shared
{
    public static class StringKeyExtensions
    {
        /// <summary>
        /// The form a key is searched by: upper case, at most 400 characters.
        /// </summary>
        public static string ToUpperKey(this string key)
        {
            if (key == null)
                return null;

            var upperKey = key.ToUpperInvariant();
            return upperKey.Length > 400 ? upperKey.Substring(0, 400) : upperKey;
        }
    }
}
