using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The timesheet client's QuickBooks export settings, with the members the migration copies.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        public int AccountYear { get; set; }
        public string AncestorRuleTimeFrames { get; set; }
        public string ClientId { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// The matching modes are kept as raw ints rather than an enum and are copied as read.
        /// </summary>
        public int ExistingCustomerMatching { get; set; }
        public int ExistingEmployeeMatching { get; set; }
        public bool ExportDisabled { get; set; }
        public bool LastExportFailed { get; set; }
        public DateTime? LastRanTime { get; set; }
        /// <summary>
        /// The punch-in and punch-out times are whole hours only.
        /// </summary>
        public int PunchInTimeHour { get; set; }
        public int PunchOutTimeHour { get; set; }
    }
}
