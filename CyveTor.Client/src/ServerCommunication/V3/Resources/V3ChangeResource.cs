using System;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;

namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// One change of a change log; its values go through EntityValuesConverter.
    /// </summary>
    public class V3ChangeResource {
        public string ChangeId { get; set; }
        public ChangeType ChangeType { get; set; }
        public string EntityType { get; set; }
        public int EntityId { get; set; }
        /// <summary>
        /// Stays nullable on the wire, as on the change.
        /// </summary>
        public int? LocalId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public ChangeValues NewValues { get; set; }
        public ChangeValues OldValues { get; set; }

        /// <summary>
        /// ChangeId travels as its formatted string and CreateChange parses it back. Format and
        /// Parse must stay inverse, or a round trip alters the id.
        /// </summary>
        public static V3ChangeResource Create(Change change) => new V3ChangeResource {
            ChangeId = change.ChangeId.Format(),
            ChangeType = change.ChangeType,
            EntityType = change.EntityType,
            EntityId = change.EntityId,
            LocalId = change.LocalId,
            Timestamp = change.Timestamp,
            NewValues = change.NewValues,
            OldValues = change.OldValues
        };

        public Change CreateChange() =>
            new Change(RandomSequence.Parse(ChangeId), ChangeType, EntityType, EntityId, LocalId, Timestamp, NewValues, OldValues);
    }
}
