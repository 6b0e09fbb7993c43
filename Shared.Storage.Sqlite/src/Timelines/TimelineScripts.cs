using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Sqlite.Timelines
{
    public static class TimelineScripts
    {
        /// <summary>
        /// Loaded from the embedded script resource once, when the class is first used.
        /// </summary>
        public static readonly string V1_0_0_0 = ResourceHelper.GetStringResource(@"Timelines.Scripts.V1_0_0_0.sql");
    }
}
