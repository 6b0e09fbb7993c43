using System;

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// The settings of the QuickBooks export.
    /// </summary>
    public class QuickBooksSettings
    {
        /// <summary>
        /// QuickBooksSettingsDatabase stores this as one document with the fixed id
        /// "QuickBooksSettings".
        /// </summary>
        public int AccountYear { get; set; }
        public string AncestorRuleTimeFrames { get; set; }
        public string ClientId { get; set; }
        public string Country { get; set; }
        public int ExistingCustomerMatching { get; set; }
        public int ExistingEmployeeMatching { get; set; }
        public bool ExportDisabled { get; set; }
        public bool LastExportFailed { get; set; }
        public DateTime? LastRanTime { get; set; }
        public int PunchInTimeHour { get; set; }
        public int PunchOutTimeHour { get; set; }
    }
}
