namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// A document id with its timestamp.
    /// </summary>
    public class DocumentTimestamp
    {
        public string Id { get; }

        public string Timestamp { get; }

        public DocumentTimestamp(string id, string timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }
    }
}
