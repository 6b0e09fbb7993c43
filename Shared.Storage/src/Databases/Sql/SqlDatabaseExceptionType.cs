namespace Shared.Storage.Databases.Sql
{
    public enum SqlDatabaseExceptionType
    {
        /// <summary>The file is not a database, or the password is wrong.</summary>
        NotADatabase,
        /// <summary>The database is locked by another connection.</summary>
        Busy,
        /// <summary>The database file is damaged.</summary>
        Corrupt,
        /// <summary>The disk is full.</summary>
        Full,
    }
}
