using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// The state of the last active tag controller, kept value by value as the old database stored it.
    /// </summary>
    public class LastActiveTagController
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
