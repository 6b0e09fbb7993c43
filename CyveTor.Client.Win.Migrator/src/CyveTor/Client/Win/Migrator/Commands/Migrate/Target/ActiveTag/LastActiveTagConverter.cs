using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// Turns the old database's last active tag values into the target's; null stays null.
    /// </summary>
    public static class LastActiveTagConverter
    {
        public static LastActiveTagController Convert(SourceLastActiveTagController source)
        {
            // A null source gives null rather than an empty controller.
            return source == null ? null : new LastActiveTagController { Values = source.Values };
        }

        public static LastStopwatchTag Convert(SourceLastStopwatchTag source)
        {
            return source == null ? null : new LastStopwatchTag(source.Tags, source.Notes);
        }

        public static LastTimerDurations Convert(SourceLastTimerDurations source)
        {
            // A missing duration list becomes an empty one. A record without durations then still
            // converts, to a LastTimerDurations with no pairs, instead of failing in Select.
            return source == null
                ? null
                : new LastTimerDurations((source.DurationList ?? new System.Collections.Generic.List<SourceLastDuration>())
                    .Select(x => new LastDurationKeyValuePair(x.Key, x.Value)).ToList());
        }

        public static LastPomodoroTag Convert(SourceLastPomodoroTag source)
        {
            // The work and break tags convert on their own, so either may be null while the
            // pomodoro tag is still built.
            return source == null ? null : new LastPomodoroTag(Convert(source.WorkTag), Convert(source.BreakTag));
        }

        /// <summary>
        /// In this class it is used only for the pomodoro work and break tags.
        /// </summary>
        private static TagNoteCombination Convert(SourceTagNoteCombination source)
        {
            return source == null ? null : new TagNoteCombination(source.Tags, source.Notes);
        }
    }
}
