using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A document received from a synchronization server, keyed by its hash key.
    /// </summary>
    public class SourceServerDocument : SourceDocument
    {
        /// <summary>
        /// With no setters, HashKey stays null and InsertServerDate stays DateTime.MinValue when
        /// this constructor is used.
        /// </summary>
        public SourceServerDocument()
        {
        }

        public SourceServerDocument(Guid guid, string hashKey, DateTime insertServerDate, long revisionNumber, DateTime revisionDate, long dataSize, byte[] dataCompressed)
            : base(guid, revisionNumber, revisionDate, dataSize, dataCompressed)
        {
            HashKey = hashKey;
            InsertServerDate = insertServerDate;
        }

        /// <summary>
        /// Unlike HashKey and InsertServerDate, Id can be set after construction.
        /// </summary>
        public string Id { get; set; }
        public string HashKey { get; }
        public DateTime InsertServerDate { get; }
    }
}
