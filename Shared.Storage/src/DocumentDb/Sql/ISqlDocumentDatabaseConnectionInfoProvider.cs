namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// Supplies the connection info of the database the documents are stored in.
    /// </summary>
    public interface ISqlDocumentDatabaseConnectionInfoProvider
    {
        SqlConnectionInfo ConnectionInfo { get; }
    }
}
