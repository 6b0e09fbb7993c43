namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// An environment by its id, with its device name.
    /// </summary>
    public class V3EnvironmentResource {
        public string EnvironmentId { get; set; }
        public string DeviceName { get; set; }
    }
}
