using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Storage.Databases.Sql.Timelines
{
    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public static string GetChangeTableName(string changeLogKey)
        {
            // The first 10 bytes of SHA-1 give 20 lowercase hex digits, so a name is "Change_"
            // plus 20 digits. The same key always gives the same name.
            return "Change_" + GetKeyHash(changeLogKey);
        }

        public static string GetContentTableName(string changeLogKey)
        {
            return "Content_" + GetKeyHash(changeLogKey);
        }

        public DbTable GetContentTable(string changeLogKey)
        {
            // The column names and types match those in CreateChangeLogTablesSql.
            return DbTable.Create(GetContentTableName(changeLogKey), DbColumn.Create<int>("id"), DbColumn.Create<byte[]>("content"));
        }

        public string CreateChangeLogTablesSql(string changeLogKey)
        {
            // "if not exists" lets the script run again without failing.
            return $"create table if not exists {GetContentTableName(changeLogKey)} (id integer not null primary key, content blob not null);"
                + $"create table if not exists {GetChangeTableName(changeLogKey)} (sequence integer not null primary key, content_id integer not null);";
        }

        public string InsertChangeSql(string changeLogKey)
        {
            return $"insert into {GetChangeTableName(changeLogKey)} (sequence, content_id) values (@sequence, @contentId)";
        }

        public string GetChunksSql(string changeLogKey)
        {
            // Chunks come back in sequence order, which is the order they were written in.
            return $"select t.content from {GetChangeTableName(changeLogKey)} c join {GetContentTableName(changeLogKey)} t on t.id = c.content_id order by c.sequence";
        }

        /// <summary>
        /// Keys may hold any character, so table names carry a hash of the key instead.
        /// </summary>
        private static string GetKeyHash(string changeLogKey)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(changeLogKey)).Take(10).Select(b => b.ToString("x2")));
            }
        }
    }
}
