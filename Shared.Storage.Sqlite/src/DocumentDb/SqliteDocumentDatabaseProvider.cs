/*
 * Builds the SQL text that callers run against the SQLite Document table for full-row, metadata,
 * timestamp and count selects, and for inserts, updates and deletes. Every filtered statement
 * shares one WHERE clause built from a DocumentQuery. That clause is always limited to
 * @DocumentType and is narrowed by whichever id, key, index, owner or timestamp filters are set.
 * No value is written into the text; it only names parameters, including numbered ones such as
 * @Id1 and @Id2, which the caller must bind in the same order as the query's lists.
 */
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using System.Linq;
using System.Text;

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider : ISqlDocumentDatabaseProvider
    {
        public string QuerySql(DocumentQuery query)
        {
            return @"select Id, Key, IndexValue, Owner, UpdatedUtcTime, Timestamp, Content from Document where " + CreateSqlWhere(query);
        }

        public string QueryMetadataSql(DocumentQuery query)
        {
            return @"select Id, Key, IndexValue, Owner, UpdatedUtcTime, Timestamp from Document where " + CreateSqlWhere(query);
        }

        public string QueryTimestampsSql(DocumentQuery query)
        {
            return @"select Id, Timestamp from Document where " + CreateSqlWhere(query);
        }

        public string CountSql(DocumentQuery query)
        {
            return @"select count(1) from Document where " + CreateSqlWhere(query);
        }

        public string CreateDocumentSql()
        {
            return @"insert into Document (Id, Key, IndexValue, Owner, Timestamp, Content, DocumentType, UpdatedUtcTime) values "
                + @"(@Id, @Key, @IndexValue, @Owner, @Timestamp, @Content, @DocumentType, @UpdatedUtcTime)"
                ;
        }

        public string UpdateDocumentSql(bool key, bool timestamp)
        {
            return @"update Document set "
                + (key ? "Key = @Key, " : "")
                + @"IndexValue = @IndexValue, "
                + @"Owner = @Owner, "
                + @"Timestamp = @NewTimestamp, "
                + @"Content = @Content, "
                + @"UpdatedUtcTime = @UpdatedUtcTime "
                + @"where Id = @Id and DocumentType = @DocumentType " 
                + (timestamp ? "and Timestamp = @Timestamp" : "")
                + " "
                ;
        }
        /// <summary>
        /// Follows the same timestamp rule as UpdateDocumentSql but writes only Timestamp and
        /// UpdatedUtcTime, leaving Key, IndexValue, Owner and Content as they are.
        /// </summary>
        public string UpdateTimestampSql(bool timestamp)
        {
            return @"update Document set "
                + @"Timestamp = @NewTimestamp, " 
                + @"UpdatedUtcTime = @UpdatedUtcTime "
                + @"where Id = @Id and DocumentType = @DocumentType " 
                + (timestamp ? "and Timestamp = @Timestamp" : "")
                + " "

                ;
        }

        public string DeleteDocumentSql(DocumentQuery query)
        {
            return @"delete from Document where " + CreateSqlWhere(query);
        }

        private string CreateSqlWhere(DocumentQuery query)
        {
            var sb = new StringBuilder();

            sb.Append(@"DocumentType = @DocumentType");

            if (query.Ids != null)
            {
                sb.Append(@" and Id in (" + string.Join(@",", query.Ids.Select((k, i) => $@"@Id{i + 1}")) + @")");
            }

            if (query.Keys != null)
            {
                sb.Append(@" and [Key] in (" + string.Join(@",", query.Keys.Select((k, i) => $@"@Key{i + 1}")) + @")");
            }

            if (query.Indexes != null)
            {
                sb.Append(@" and IndexValue in (" + string.Join(@",", query.Indexes.Select((k, i) => $@"@IndexValue{i + 1}")) + @")");
            }

            if (query.Owners != null)
            {
                sb.Append(@" and Owner in (" + string.Join(@",", query.Owners.Select((k, i) => $@"@Owner{i + 1}")) + @")");
            }

            // Only whether Timestamp is set matters here; its value reaches SQL through the
            // @Timestamp parameter the caller binds.
            if (query.Timestamp != null)
            {
                sb.Append(@" and Timestamp = @Timestamp");
            }

            return sb.ToString();
        }
    }
}
