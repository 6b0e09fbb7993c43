using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The stored state of the active-tag controller; its members are kept as the document holds them.
    /// </summary>
    public class SourceLastActiveTagController
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
