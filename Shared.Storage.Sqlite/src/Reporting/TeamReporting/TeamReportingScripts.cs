using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Reporting.TeamReporting
{
    /// <summary>
    /// SQL for each team report version, loaded from embedded resources when the class is first
    /// used. Table names start with {tablePrefix}.
    /// </summary>
    public static class TeamReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource(@"TeamReporting.Scripts.V1_0_0_0.sql");
    }
}
