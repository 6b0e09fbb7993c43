using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>
    /// Reads the tag browser's pinned tags from the old database; null when it stored none.
    /// </summary>
    public static class PinnedTagLoader
    {
        public static PinnedTag[] Load(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            return reader.GetPinnedTags(cancellationToken)?.Select(x => new PinnedTag { TagKey = x.TagKey }).ToArray();
        }
    }
}
