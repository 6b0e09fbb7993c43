using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// A saved timesheet: its TimeSheet row, with the view settings that its Parameters document holds.
    /// </summary>
    public class SourceTimeSheet
    {
        /// <summary>
        /// Key of the TimeSheet row this timesheet was read from.
        /// </summary>
        public string Key { get; set; }
        public string Parameters { get; set; }
        /// <summary>
        /// Nullable, so a timesheet may carry no last access time.
        /// </summary>
        public DateTime? LastAccess { get; set; }
        public string LegacyIsStarredData { get; set; }
        public bool IsStarred { get; set; }
        public string MiscSettings { get; set; }
        public string QuickSearchesBrowserPageSettings { get; set; }
        public string SummaryBrowserPageSettings { get; set; }
        public int TimesheetsTabIndex { get; set; }
        public bool IsActive { get; set; }
        public bool LockGroupsAndTags { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SourceDateRangeViewSave DateRangeViewSave { get; set; }
        public int RoundNearest { get; set; }
        public SourceTimelineSelectViewSave TimelinesViewSave { get; set; }
        public SourceFormulaViewSave FormulaViewSave { get; set; }
        public SourceDataSelection DataSelection { get; set; }
        public string OrderByColumnIdentifier { get; set; }
        public bool OrderByDescending { get; set; }
    }

    /// <summary>
    /// Of the formula view, only the selected date formula is carried over.
    /// </summary>
    public class SourceFormulaViewSave
    {
        public string[] SelectedDateFormula { get; set; }
    }

    /// <summary>
    /// The data selection settings read from the Parameters document. GroupBy and TimeScale are
    /// kept as plain integers.
    /// </summary>
    public class SourceDataSelection
    {
        public bool ShowOnlySelectedLeafRows { get; set; }
        public bool MergeDifferentTimelineTypes { get; set; }
        public int GroupBy { get; set; }
        public int TimeScale { get; set; }
    }
}
