using System.Collections.Generic;

namespace Shared.Storage.Reporting
{
    /// <summary>
    /// The groups and group lists of a report as they are after an update, by id.
    /// </summary>
    public class ReportEntityCache
    {
        public Dictionary<int, ReportGroup> GroupCache { get; } = new Dictionary<int, ReportGroup>();

        public Dictionary<int, ReportGroupList> GroupListCache { get; } = new Dictionary<int, ReportGroupList>();
    }
}
