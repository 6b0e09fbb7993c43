using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

/// <summary>
/// Creates the reader of the old database at the given path, opened with the given password.
/// </summary>
internal static class SourceReaderFactory
{
    public static SourceDatabaseReader Create(string databasePath, string databasePassword)
    {
        return new SourceDatabaseReader(databasePath, databasePassword);
    }
}
