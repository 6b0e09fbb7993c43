namespace Shared.Storage.Reporting
{
    /// <summary>
    /// The kind of a report group, stored as a byte; the values come from the report generators.
    /// </summary>
    public enum ReportGroupType : byte
    {
    }
}
