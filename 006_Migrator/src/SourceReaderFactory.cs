using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

internal static class SourceReaderFactory
{
    public static SourceDatabaseReader Create(string databasePath, string databasePassword)
    {
        return new SourceDatabaseReader(databasePath, databasePassword);
    }
}
