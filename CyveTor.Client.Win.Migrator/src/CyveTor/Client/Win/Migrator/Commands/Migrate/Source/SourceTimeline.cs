using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The Timeline row's other columns.
    /// </summary>
    public partial class SourceTimeline
    {
        /// <summary>
        /// Id and Name expose TimelineId and DisplayName under the row's column names.
        /// </summary>
        public int Id => TimelineId;
        public string Name => DisplayName;
        /// <summary>
        /// The setters are internal, so code outside this assembly can read these members but not
        /// change them.
        /// </summary>
        public string TimelineKey { get; internal set; }
        public string Description { get; internal set; }
        public bool Premade { get; internal set; }
        public string Intervals { get; internal set; }
        public bool UseRecordingTags { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public bool Active { get; internal set; }
        public bool HideFully { get; internal set; }
        public string RecentSearches { get; internal set; }
        public bool FlatFolderExpanded { get; internal set; }
        public string CategoryFieldName { get; internal set; }
        public string CategoryValue { get; internal set; }
        public int WeekStart { get; internal set; }
        public bool PauseWhenScreenLocked { get; internal set; }
        public int KeepDataForWeeks { get; internal set; }
        public bool IsDefaultTimeline { get; internal set; }
        public string CcId { get; internal set; }
        public bool IsTagUserTimeline { get; internal set; }
        public bool IsTagUserStatisticsTimeline { get; internal set; }
        public int WritebackTagStatisticsType { get; internal set; }
        public string WritebackTagStatisticsList { get; internal set; }
        public string WritebackEventsFolderNames { get; internal set; }
        public DateTime? LastModifiedAt { get; internal set; }
        public string LastModifiedComputerName { get; internal set; }
        public string InitialSearchString { get; internal set; }
        public bool InitialSearchIsValid { get; internal set; }
        public long BonsaiBlobStoreCleanedRevisionLimit { get; internal set; }
        public string SyncDatabase { get; internal set; }
        public int SyncMode { get; internal set; }
    }
}
