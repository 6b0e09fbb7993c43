using System;
using System.Security.Cryptography;
using System.Text;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    /// <summary>
    /// A number that stands for a storage path (timeline, group, folder): the first four bytes of
    /// the SHA-1 of the parts, so the same path always gives the same number.
    /// </summary>
    public static class StorageKey
    {
        public static int Create(string timeline, string group, string folder)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Join("/", timeline, group, folder)));
                return BitConverter.ToInt32(hash, 0);
            }
        }
    }

    /// <summary>
    /// The target's item types of a top list; the old database numbers them the same way.
    /// </summary>
    public static class StatisticsItemTypes
    {
        public static int FromSource(int itemType)
        {
            return itemType;
        }
    }
}
