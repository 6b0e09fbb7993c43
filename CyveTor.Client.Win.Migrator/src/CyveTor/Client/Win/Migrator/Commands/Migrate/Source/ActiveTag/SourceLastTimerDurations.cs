using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastTimerDurations
    {
        /// <summary>
        /// A list of key and value pairs, so nothing here stops two entries from sharing a Key.
        /// </summary>
        public List<SourceLastDuration> DurationList { get; set; }
    }

    public class SourceLastDuration
    {
        public string Key { get; set; }
        public TimeSpan Value { get; set; }
    }
}
