using System.IO;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

/// <summary>
/// The folder the migration writes the new database into, as a full path.
/// </summary>
internal static class MigrationPathResolver
{
    public static string Resolve(MigrateConfiguration configuration)
    {
        return Path.GetFullPath(string.IsNullOrEmpty(configuration.TargetFolder) ? Directory.GetCurrentDirectory() : configuration.TargetFolder);
    }
}
