using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Serialization.Dtos
{
    /// <summary>
    /// A change as stored in a change log chunk. A chunk is the UTF-8 JSON array of its changes.
    /// </summary>
    public class ChangeDto
    {
        /// <summary>
        /// The formatted RandomSequence text. ToChange parses it back, so it must stay in that
        /// format.
        /// </summary>
        public string ChangeId { get; set; }

        public ChangeType ChangeType { get; set; }

        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public int? LocalId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public Dictionary<string, object> NewValues { get; set; }

        public Dictionary<string, object> OldValues { get; set; }

        /// <summary>
        /// NewValues and OldValues are copied into new dictionaries, so the DTO does not share them
        /// with the change.
        /// </summary>
        public static ChangeDto CreateFrom(Change change)
        {
            return new ChangeDto
            {
                ChangeId = change.ChangeId.Format(),
                ChangeType = change.ChangeType,
                EntityType = change.EntityType,
                EntityId = change.EntityId,
                LocalId = change.LocalId,
                Timestamp = change.Timestamp,
                NewValues = change.NewValues.ToDictionary(v => v.Key, v => v.Value),
                OldValues = change.OldValues.ToDictionary(v => v.Key, v => v.Value),
            };
        }

        public Change ToChange()
        {
            return new Change(RandomSequence.Parse(ChangeId), ChangeType, EntityType, EntityId, LocalId, Timestamp,
                new ChangeValues(NewValues), new ChangeValues(OldValues));
        }

        /// <summary>
        /// A chunk is the UTF-8 bytes of the JSON array written with JsonSettings.Default.
        /// DeserializeChunk reads it with the same settings, and the two must stay alike.
        /// </summary>
        public static byte[] SerializeChunk(ChangeDto[] changes)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes, JsonSettings.Default));
        }

        public static ChangeDto[] DeserializeChunk(byte[] chunk)
        {
            return JsonConvert.DeserializeObject<ChangeDto[]>(Encoding.UTF8.GetString(chunk), JsonSettings.Default);
        }
    }
}
