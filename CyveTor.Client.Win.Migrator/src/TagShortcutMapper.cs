/*
 * Reads tag shortcuts from the source database and copies each one's tags, notes and key into a
 * new target TagShortcut. It returns one target per source entry, in source order, fully built as
 * an array.
 */
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;

class TagShortcutMapper
{
    public static TagShortcut[] ConvertTagShortcuts(SourceDatabaseReader source, CancellationToken cancellationToken)
    {
        var sourceTagShortcuts = source.GetTagShortcuts(cancellationToken);

        return sourceTagShortcuts.Select(x => new TagShortcut
        {
            Tags = x.Tags,
            Notes = x.Notes,
            Key = x.Key
        }).ToArray();
    }
}
