using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// The tag browser's PinnedTags state.
    /// </summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }

        public SourcePinnedTag[] ToStatistics()
        {
            // A document without a PinnedTags member gives an empty array, never null.
            return PinnedTags ?? Array.Empty<SourcePinnedTag>();
        }
    }
}
