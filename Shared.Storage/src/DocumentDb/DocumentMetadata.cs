using System;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// The columns of a stored document beside its content.
    /// </summary>
    public class DocumentMetadata
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public string IndexValue { get; set; }

        public string Owner { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
