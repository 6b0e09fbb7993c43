using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Reporting.EnvironmentReporting
{
    /// <summary>
    /// SQL for each environment report version, loaded from embedded resources when the class is first
    /// used. Table names start with {tablePrefix}.
    /// </summary>
    public static class EnvironmentReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource(@"EnvironmentReporting.Scripts.V1_0_0_0.sql");
    }
}
