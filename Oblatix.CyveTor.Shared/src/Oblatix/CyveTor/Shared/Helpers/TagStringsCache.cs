using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared.Helpers
{
    /// <summary>
    /// The hash of a tag string (hex SHA-1 of its UTF-8 bytes), computed once per string.
    /// </summary>
    public static class TagStringsCache
    {
        private static readonly ConcurrentDictionary<string, string> Hashes = new ConcurrentDictionary<string, string>();

        public static string GetValue(string value)
        {
            return Hashes.GetOrAdd(value, v =>
            {
                using (var sha1 = SHA1.Create())
                    return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(v)).Select(b => b.ToString("x2")));
            });
        }
    }
}
