namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// The tables of a change log: the content table holds the chunks (serialized changes), the
    /// change table lists them in order (sequence = chunk number, content_id = content row).
    /// </summary>
    public interface ISqlTimelineDatabaseProvider
    {
        DbTable GetContentTable(string changeLogKey);

        string CreateChangeLogTablesSql(string changeLogKey);

        /// <summary>
        /// Parameters @sequence and @contentId.
        /// </summary>
        string InsertChangeSql(string changeLogKey);

        /// <summary>
        /// The content of every chunk, in chunk order.
        /// </summary>
        string GetChunksSql(string changeLogKey);
    }
}
