using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Timelines
{
    public class TimelineChanges
    {
        public Change[] Changes { get; }

        /// <summary>
        /// The array is kept as given, not copied.
        /// </summary>
        public TimelineChanges(Change[] changes)
        {
            Changes = changes;
        }
    }
}
