using Shared.Storage.Timelines;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// A change log as stored: its state, the number of its last chunk, and the timestamp of its
    /// document (null before it is first stored).
    /// </summary>
    public class SqlChangeLog
    {
        public ChangeLog ChangeLog { get; }

        public int LastChunkNumber { get; }

        public string Timestamp { get; }

        public SqlChangeLog(ChangeLog changeLog, int lastChunkNumber, string timestamp = null)
        {
            ChangeLog = changeLog;
            LastChunkNumber = lastChunkNumber;
            Timestamp = timestamp;
        }
    }
}
