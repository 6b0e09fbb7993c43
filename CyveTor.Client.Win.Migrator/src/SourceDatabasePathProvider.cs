using System;
using System.IO;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

/// <summary>
/// The old database the migration reads, as a full path; it must exist.
/// </summary>
internal static class SourceDatabasePathProvider
{
    public static string GetPath(MigrateConfiguration configuration)
    {
        if (string.IsNullOrEmpty(configuration.SourceDatabasePath))
            throw new ArgumentException("No source database given: migrate --source <file> [--password <password>] [--target <folder>]");

        var path = Path.GetFullPath(configuration.SourceDatabasePath);
        if (!File.Exists(path))
            throw new FileNotFoundException("The source database " + path + " does not exist.", path);

        return path;
    }
}
