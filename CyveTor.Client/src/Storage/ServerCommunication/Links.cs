using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// The links of a resource, as a JSON array of {Rel, Href}.
    /// </summary>
    public class Links : List<Link> {
        /// <summary>
        /// The address of the first link with this relation, or null.
        /// </summary>
        public string Url(string rel) => this.FirstOrDefault(l => l.Rel == rel)?.Href;
    }
}
