using System;
using System.Dynamic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Tag-source instance record as stored in the target database.
    /// </summary>
    public class TagSourceInstanceDocument
    {
        /// <summary>
        /// Unique ID of the tag source instance
        /// </summary>
        private readonly int tagSourceInstanceId;

        /// <summary>
        /// Full service name
        /// </summary>
        private string serviceProviderId;

        /// <summary>
        /// Tag Source internal name
        /// </summary>
        private string name;

        /// <summary>
        /// Tags that are automatically set when activity starts
        /// </summary>
        private string[] startingTags;

        /// <summary>
        /// Indicates if activities can apply tags from this Tag source
        /// </summary>
        private bool isApprovedTagSource;

        /// <summary>
        /// Tag source settings encoded as object
        /// </summary>
        private ExpandoObject settings;

        /// <summary>
        /// UTC time of the last update; filled from store metadata on load and read-only
        /// afterwards.
        /// </summary>
        private readonly DateTime updatedUtcTime;

        /// <summary>
        /// Timestamp property
        /// </summary>
        private readonly string timestamp;

        /// <summary>
        /// Parameterless constructor leaves the id at zero, the time at DateTime.MinValue and every
        /// reference field null.
        /// </summary>
        public TagSourceInstanceDocument()
        {
        }

        /// <summary>
        /// The store rebuilds loaded documents through this constructor, taking the id, updated
        /// time and timestamp from metadata rather than the document body.
        /// </summary>
        public TagSourceInstanceDocument(
            int tagSourceInstanceId,
            string serviceProviderId,
            string name,
            string[] startingTags,
            bool isApprovedTagSource,
            ExpandoObject settings,
            DateTime updatedUtcTime,
            string timestamp)
        {
            this.tagSourceInstanceId = tagSourceInstanceId;
            this.serviceProviderId = serviceProviderId;
            this.name = name;
            this.startingTags = startingTags;
            this.isApprovedTagSource = isApprovedTagSource;
            this.settings = settings;
            this.updatedUtcTime = updatedUtcTime;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Unique ID of the tag source instance
        /// </summary>
        public int TagSourceInstanceId
        {
            // Read-only because the id is fixed at construction, and it is the key the store uses
            // for id conversion.
            get { return this.tagSourceInstanceId; }
        }

        /// <summary>
        /// Full service name
        /// </summary>
        public string ServiceProviderId
        {
            get { return this.serviceProviderId; }
            set { this.serviceProviderId = value; }
        }

        /// <summary>
        /// Tag Source internal name
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Tags that are automatically set when activity starts
        /// </summary>
        public string[] StartingTags
        {
            get { return this.startingTags; }
            set { this.startingTags = value; }
        }

        /// <summary>
        /// Indicates if activities can apply tags from this Tag source
        /// </summary>
        public bool IsApprovedTagSource
        {
            get { return this.isApprovedTagSource; }
            set { this.isApprovedTagSource = value; }
        }

        /// <summary>
        /// Tag source settings encoded as object
        /// </summary>
        public ExpandoObject Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }

        /// <summary>
        /// Has no setter, so only the full constructor can give it a value.
        /// </summary>
        public DateTime UpdatedUtcTime
        {
            get { return this.updatedUtcTime; }
        }

        /// <summary>
        /// Timestamp property
        /// </summary>
        public string Timestamp
        {
            // Has no setter; the store parses it as a Guid when converting it, so it must hold a
            // Guid string whenever it is used.
            get { return this.timestamp; }
        }
    }
}
