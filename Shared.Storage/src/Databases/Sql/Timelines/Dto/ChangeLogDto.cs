using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines;

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// The document of a change log (document type "ChangeLog", id = change log key).
    /// </summary>
    public class ChangeLogDto
    {
        public string Key { get; set; }

        public string FirstChangeId { get; set; }

        public string LastChangeId { get; set; }

        public string LastGarbageCollectedChangeId { get; set; }

        public int MaxEntityId { get; set; }

        public int LastChunkNumber { get; set; }

        public string Timestamp { get; set; }

        /// <summary>
        /// The key is the document id. Each write's timestamp is the next RandomSequence after the
        /// previous one. The timestamp is kept out of the serialized body.
        /// </summary>
        public static DocumentConfiguration<ChangeLogDto> CreateConfiguration()
        {
            return DocumentConfiguration.Create<ChangeLogDto>()
                .SetDocumentType("ChangeLog")
                .SetId(c => c.Key, true)
                .DisableSequence()
                .SetComputedTimestamp(c => c.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(c => c.Timestamp)
                .SetUpdateDocumentMetadata((c, dm) =>
                {
                    // Key and Timestamp are not read from the body, so they are filled back from
                    // the document metadata.
                    c.Key = dm.Id;
                    c.Timestamp = dm.Timestamp;
                    return c;
                });
        }

        public static implicit operator SqlChangeLog(ChangeLogDto dto)
        {
            return dto == null
                ? null
                : new SqlChangeLog(
                    new ChangeLog(dto.Key, RandomSequence.Parse(dto.FirstChangeId), RandomSequence.Parse(dto.LastChangeId),
                        RandomSequence.Parse(dto.LastGarbageCollectedChangeId), dto.MaxEntityId),
                    dto.LastChunkNumber,
                    dto.Timestamp);
        }

        /// <summary>
        /// Change ids that are not set yet stay null instead of being formatted.
        /// </summary>
        public static implicit operator ChangeLogDto(SqlChangeLog changeLog)
        {
            return changeLog == null
                ? null
                : new ChangeLogDto
                {
                    Key = changeLog.ChangeLog.Key,
                    FirstChangeId = changeLog.ChangeLog.FirstChangeId?.Format(),
                    LastChangeId = changeLog.ChangeLog.LastChangeId?.Format(),
                    LastGarbageCollectedChangeId = changeLog.ChangeLog.LastGarbageCollectedChangeId?.Format(),
                    MaxEntityId = changeLog.ChangeLog.MaxEntityId,
                    LastChunkNumber = changeLog.LastChunkNumber,
                    Timestamp = changeLog.Timestamp,
                };
        }
    }
}
