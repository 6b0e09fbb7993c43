using System;

namespace CyveTor.Client.ServerCommunication.V2.Resources {
    /// <summary>
    /// What a client reports about itself.
    /// </summary>
    public class ClientStateResource {
        public string EnvironmentId { get; set; }
        public string DeviceName { get; set; }
        public string ApplicationVersion { get; set; }
        public DateTimeOffset Time { get; set; }
    }
}
