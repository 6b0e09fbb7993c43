using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Plugins
{
    /// <summary>
    /// Feeds activity search: the activities of a timeline from startDate to endDate (CyveTor day numbers, both
    /// included).
    /// </summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}
