namespace Shared.Storage.Reporting
{
    /// <summary>
    /// A report before and after a save; Before is null for a new report, After for a deleted one.
    /// </summary>
    public class ReportSaved
    {
        public Report Before { get; }

        public Report After { get; }

        public ReportSaved(Report before, Report after)
        {
            Before = before;
            After = after;
        }
    }
}
