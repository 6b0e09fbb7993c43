using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Reporting.UserReporting
{
    /// <summary>
    /// SQL for each user report version, loaded from embedded resources when the class is first
    /// used. Table names start with {tablePrefix}.
    /// </summary>
    public static class UserReportingScripts
    {
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource(@"UserReporting.Scripts.V1_0_0_0.sql");
    }
}
