namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// A connection string and the password the database is opened with. The password is kept
    /// apart from the connection string, so ToString never shows it.
    /// </summary>
    public class SqlConnectionInfo
    {
        public string ConnectionString { get; }

        public string Password { get; }

        public SqlConnectionInfo(string connectionString, string password)
        {
            ConnectionString = connectionString;
            Password = password;
        }

        public override string ToString()
        {
            return ConnectionString;
        }
    }
}
