using CyveTor.Client.ServerCommunication.V3.Resources;
using CyveTor.Client.Storage.ServerCommunication;

namespace CyveTor.Client.ServerCommunication.V2.Resources {
    /// <summary>
    /// The activity changes of a timeline, with the link ("updated") that asks for the ones added after them.
    /// </summary>
    public class V2TimelineResource {
        public string TimelineKey { get; set; }
        public string Name { get; set; }
        public string LastChangeId { get; set; }
        public V3ChangeResource[] Activities { get; set; }
        public Links Links { get; set; }
    }
}
