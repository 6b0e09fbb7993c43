using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A timeline shared from one user to another through the server.
    /// </summary>
    public class SourceTimelineShare
    {
        /// <summary>
        /// Created this way, every get-only member keeps its default (Guid.Empty,
        /// DateTime.MinValue, null, State 0), and only the settable members can be filled.
        /// </summary>
        public SourceTimelineShare()
        {
        }

        public SourceTimelineShare(Guid guid, DateTime sharedFromDate, Guid sharedFromUserGuid, DateTime? sharedToDate, Guid sharedToUserGuid, DateTime insertServerDate, DateTime? updateServerDate, DateTime? confirmServerDate, int state, string data)
        {
            Guid = guid;
            SharedFromDate = sharedFromDate;
            SharedFromUserGuid = sharedFromUserGuid;
            SharedToDate = sharedToDate;
            SharedToUserGuid = sharedToUserGuid;
            InsertServerDate = insertServerDate;
            UpdateServerDate = updateServerDate;
            ConfirmServerDate = confirmServerDate;
            State = state;
            Data = data;
        }

        public Guid Guid { get; }
        public DateTime SharedFromDate { get; }
        public Guid SharedFromUserGuid { get; }
        /// <summary>
        /// Only SharedToDate, UpdateServerDate and ConfirmServerDate may be null. The other dates
        /// are always set.
        /// </summary>
        public DateTime? SharedToDate { get; }
        public Guid SharedToUserGuid { get; }
        public DateTime InsertServerDate { get; }
        public DateTime? UpdateServerDate { get; }
        public DateTime? ConfirmServerDate { get; }
        public int State { get; }
        public string Data { get; }
        /// <summary>
        /// No constructor sets these members; they must be assigned afterwards.
        /// </summary>
        public string Id { get; set; }
        public string UserName { get; set; }
        public string AccessType { get; set; }
        public string TimelineId { get; set; }
        public DateTime CreationTimeUtc { get; set; }
    }
}
