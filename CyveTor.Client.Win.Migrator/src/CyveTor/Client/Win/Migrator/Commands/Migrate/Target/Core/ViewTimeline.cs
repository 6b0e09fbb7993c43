using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// Target-side record of one timeline as the newer client stores it.
    /// </summary>
    public class ViewTimeline
    {
        public int TimelineId { get; set; }
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
        public string BaseSchemaName { get; set; }
        public string DisplayName { get; set; }
        public int DisplayOrder { get; set; }
        public string SourceType { get; set; }
        public string SourceAddress { get; set; }
        public int UpdateInterval { get; set; }
        public string Timestamp { get; set; }
        public DateTime UpdatedUtcTime { get; set; }
        /// <summary>
        /// Plugin settings rebuilt from the old stored text data; keys depend on the timeline's
        /// base schema.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }

        public int Id => TimelineId;

        public string Name => DisplayName;

        /// <summary>
        /// The timeline's type, as formulas name it: its schema.
        /// </summary>
        public string Type => SchemaName;

        /// <summary>
        /// The key a formula refers to a key timeline by.
        /// </summary>
        public string BackupId => TimelineKey;
    }
}
