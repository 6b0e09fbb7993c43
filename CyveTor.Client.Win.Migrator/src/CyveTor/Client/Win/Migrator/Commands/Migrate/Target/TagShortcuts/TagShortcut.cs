/*
 * Target-side tag shortcut, holding a set of tags and notes for one key character.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public class TagShortcut
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
        public char Key { get; set; }
    }
}
