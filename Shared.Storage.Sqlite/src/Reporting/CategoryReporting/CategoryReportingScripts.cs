using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Reporting.CategoryReporting
{
    /// <summary>
    /// SQL for each category report version, loaded from embedded resources when the class is first
    /// used. Table names start with {tablePrefix}.
    /// </summary>
    public static class CategoryReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource(@"CategoryReporting.Scripts.V1_0_0_0.sql");
    }
}
