namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>
    /// A document found in an application: what identifies it (a file path, say), how it is shown and its kind.
    /// </summary>
    public class DocumentInfo
    {
        public string DocumentIdentifier { get; set; }

        public string Description { get; set; }

        public string DocumentType { get; set; }
    }
}
