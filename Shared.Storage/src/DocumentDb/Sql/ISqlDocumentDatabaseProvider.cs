namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// The SQL of the Document table. Parameters: @DocumentType, @Id, @Key, @IndexValue, @Owner,
    /// @Timestamp, @NewTimestamp, @Content, @UpdatedUtcTime, and @Id1..n, @Key1..n,
    /// @IndexValue1..n, @Owner1..n for the lists of a query.
    /// </summary>
    public interface ISqlDocumentDatabaseProvider
    {
        string QuerySql(DocumentQuery query);

        string QueryMetadataSql(DocumentQuery query);

        string QueryTimestampsSql(DocumentQuery query);

        string CountSql(DocumentQuery query);

        string CreateDocumentSql();

        string UpdateDocumentSql(bool key, bool timestamp);

        string UpdateTimestampSql(bool timestamp);

        string DeleteDocumentSql(DocumentQuery query);
    }
}
