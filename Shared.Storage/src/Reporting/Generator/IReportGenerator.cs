namespace Shared.Storage.Reporting.Generator
{
    /// <summary>
    /// A report kind; its type names the report (see ReportNames).
    /// </summary>
    public interface IReportGenerator
    {
    }
}
