namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// A saved timesheet report: its date range, rounding, timelines, data selection and order.
    /// </summary>
    public class Timesheet
    {
        /// <summary>
        /// 0 means not yet saved; SaveTimesheetAsync creates such a timesheet and updates any
        /// other.
        /// </summary>
        public int TimesheetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
        public int DateRangeType { get; set; }
        public string SinceDate { get; set; }
        public string ToDate { get; set; }
        public string DateRangeViewSelectedDateFormula { get; set; }
        public int RoundNearest { get; set; }
        public bool IncludeAllTimelines { get; set; }
        public bool ExcludeSelectedTimelines { get; set; }
        public string TimelineIds { get; set; }
        public bool ShowOnlySelectedLeafRows { get; set; }
        public bool MergeDifferentTimelineTypes { get; set; }
        public int GroupBy { get; set; }
        public int TimeScale { get; set; }
        public string OrderByColumnIdentifier { get; set; }
        public bool OrderByAscending { get; set; }
        /// <summary>
        /// Not serialized into the document. TimesheetDatabase sets it from the document metadata
        /// instead.
        /// </summary>
        public string Timestamp { get; set; }
    }
}
