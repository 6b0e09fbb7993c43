using CyveTor.Client.Storage.ServerCommunication;

namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// The home resource carries only its links.
    /// </summary>
    public class HomeResource {
        public Links Links { get; set; }
    }
}
