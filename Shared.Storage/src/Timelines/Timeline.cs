using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines
{
    /// <summary>
    /// A timeline and the state of its change log; the change log's key is the timeline key.
    /// </summary>
    public class Timeline
    {
        public string TimelineKey { get; }

        public string PublishKey { get; }

        public string Name { get; }

        public ChangeLogSchema Schema { get; }

        public ChangeLog ChangeLog { get; }

        /// <summary>
        /// The highest entity id handed out in the change log.
        /// </summary>
        public int EntityId => ChangeLog.MaxEntityId;

        public Timeline(string timelineKey, string publishKey, string name, ChangeLogSchema schema, ChangeLog changeLog)
        {
            TimelineKey = timelineKey;
            PublishKey = publishKey;
            Name = name;
            Schema = schema;
            ChangeLog = changeLog ?? new ChangeLog(timelineKey, null, null, null, 0);
        }

        /// <summary>
        /// Null for a change log without changes.
        /// </summary>
        public RandomSequence GetLastChangeId()
        {
            return ChangeLog.LastChangeId;
        }

        public Timeline WithChangeLog(ChangeLog changeLog)
        {
            return new Timeline(TimelineKey, PublishKey, Name, Schema, changeLog);
        }
    }
}
