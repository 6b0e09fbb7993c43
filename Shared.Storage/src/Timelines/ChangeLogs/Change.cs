using System;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// One change of one entity in a change log: its new values, and for an update the values
    /// it had before (only those that changed).
    /// </summary>
    public class Change
    {
        public RandomSequence ChangeId { get; }

        public ChangeType ChangeType { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        /// <summary>
        /// The entity's id on the device that made the change, when it has one of its own.
        /// </summary>
        public int? LocalId { get; }

        public DateTimeOffset Timestamp { get; }

        public ChangeValues NewValues { get; }

        public ChangeValues OldValues { get; }

        public Change(RandomSequence changeId, ChangeType changeType, string entityType, int entityId, int? localId,
            DateTimeOffset timestamp, ChangeValues newValues, ChangeValues oldValues)
        {
            ChangeId = changeId;
            ChangeType = changeType;
            EntityType = entityType;
            EntityId = entityId;
            LocalId = localId;
            Timestamp = timestamp;
            NewValues = newValues ?? new ChangeValues(null);
            OldValues = oldValues ?? new ChangeValues(null);
        }
    }
}
