/*
 * Three grouping options numbered 0 to 2; an unset value is DayTagNote.
 */
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public enum FreshBooksSyncGroupOption { DayTagNote, DayTagCombinedNotes, DayTagWithoutNotes }
}
