using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Storage.Reporting
{
    public static class ReportHelper
    {
        /// <summary>
        /// A short fixed-length form of a group key that rows are matched by: SHA-1 of the key's
        /// UTF-8 bytes, Base64.
        /// </summary>
        public static string CreateKeyHash(string key)
        {
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty)));
            }
        }
    }
}
