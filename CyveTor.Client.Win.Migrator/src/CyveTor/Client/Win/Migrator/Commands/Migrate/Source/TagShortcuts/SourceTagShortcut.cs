using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    /// <summary>
    /// A tag shortcut: the key that applies it, its tags and note.
    /// </summary>
    public class SourceTagShortcut
    {
        public string GroupKey { get; set; }
        public string[] Tags { get; set; }
        public string LegacyTagNames { get; set; }
        public string Colors { get; set; }
        public DateTime? LastUsedTime { get; set; }
        public string Notes { get; set; }
        public char Key { get; set; }
    }
}
