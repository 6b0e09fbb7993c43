using CyveTor.Client.Storage.ServerCommunication;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;

namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// A timeline on the server. Sent to publish one (with Republish), and returned with its home
    /// environment, change ids and links (self, cyvetor/getchanges, cyvetor/addchanges when this client may
    /// add changes); the get-changes answer carries Changes.
    /// </summary>
    public class TimelineResource {
        public string TimelineKey { get; set; }
        public string Name { get; set; }
        public V3TimelineSchemaResource Schema { get; set; }
        public string UpdateProtocol { get; set; }
        public V3TimelinePropertyResource[] Properties { get; set; }
        public bool? Republish { get; set; }
        public V3EnvironmentResource HomeEnvironment { get; set; }
        public string LastChangeId { get; set; }
        public string LastGarbageCollectedChangeId { get; set; }
        public V3ChangeResource[] Changes { get; set; }
        public Links Links { get; set; }
    }
}
