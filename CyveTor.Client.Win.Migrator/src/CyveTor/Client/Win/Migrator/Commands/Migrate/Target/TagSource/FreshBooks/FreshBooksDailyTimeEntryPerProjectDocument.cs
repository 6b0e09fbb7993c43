/*
 * Holds the time entry ids owned by the plugin for one project on one day. The entry is keyed by
 * an index string that CreateIndex builds from the formatted date, then "-Project-", then the
 * project id. GetDate and GetProjectId split that string on '-' to get the parts back.
 */
using System;
using System.Globalization;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksDailyTimeEntryPerProjectDocument
    {
        public string[] PluginOwnedTimeEntryIds { get; set; }

        public string Index { get; set; }

        public DateTime GetDate()
        {
            var indexParts = this.Index.Split(new[] { '-' });

            // Part 0 is the whole date only if the date format adds no '-' of its own.
            return DateTime.Parse(indexParts[0]);
        }

        /// <summary>
        /// Reads the third '-'-separated part as the project id: "date-Project-7" gives 7.
        /// </summary>
        public int GetProjectId()
        {
            var indexParts = this.Index.Split(new[] { '-' });

            return int.Parse(indexParts[2]);
        }

        public static string CreateIndex(string projectId, DateTime date)
        {
            // Invariant culture keeps the date text the same whatever culture the machine uses.
            return $"{date.ToString(FreshBooksIndex.DateIndexFormat, CultureInfo.InvariantCulture)}-Project-{projectId}";
        }

        public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(
            string projectId,
            DateTime date)
        {
            // Starts with an empty id array, not null, so the array can be enumerated at once.
            return new FreshBooksDailyTimeEntryPerProjectDocument()
            {
                PluginOwnedTimeEntryIds = Array.Empty<string>(),
                Index = CreateIndex(projectId, date)
            };
        }
    }
}
