using System;
using System.Globalization;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The time entries the FreshBooks plug-in made for one project on one day; Index is
    /// "{date}-Project-{projectId}".
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument : SourceDocument
    {
        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument(Guid guid, long revisionNumber, DateTime revisionDate, long dataSize, byte[] dataCompressed)
            : base(guid, revisionNumber, revisionDate, dataSize, dataCompressed)
        {
        }

        public string[] PluginOwnedTimeEntryIds { get; set; }

        public string Index { get; set; }

        public DateTime GetDate()
        {
            // Only the text before the first '-' is parsed, so the date part of Index must contain
            // no '-'. A null Index or an unparsable date throws.
            return DateTime.Parse(Index.Split('-')[0], CultureInfo.InvariantCulture);
        }

        public int GetProjectId()
        {
            // The project id is the third '-'-separated part: "X-Project-42" gives 42. Fewer than
            // three parts throws IndexOutOfRangeException.
            return int.Parse(Index.Split('-')[2], CultureInfo.InvariantCulture);
        }
    }
}
