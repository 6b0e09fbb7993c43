using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The timesheet client's recent searches; its members are kept as the document holds them.
    /// </summary>
    public class SourceRecentSearches
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
