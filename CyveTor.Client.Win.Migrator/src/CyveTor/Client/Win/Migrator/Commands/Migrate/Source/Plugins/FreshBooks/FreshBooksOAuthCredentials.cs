using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// Carried over as stored: the migrator copies its values and reads none of them.
    /// </summary>
    public class FreshBooksOAuthCredentials
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
