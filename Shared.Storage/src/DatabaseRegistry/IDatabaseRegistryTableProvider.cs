namespace Shared.Storage.DatabaseRegistry
{
    /// <summary>
    /// The SQL of the Registry table (RegistryKey, Value, Timestamp, UpdatedUtcTime).
    /// </summary>
    public interface IDatabaseRegistryTableProvider
    {
        string CreateScript();

        string TableExistsSql();

        string CreateSql();

        string UpdateSql();

        string DeleteSql();

        string GetByKeySql();

        string GetByKeyStartSql();
    }
}
