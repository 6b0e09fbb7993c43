namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// The list of environments as one resource body.
    /// </summary>
    public class V3EnvironmentsResource {
        public V3EnvironmentResource[] Environments { get; set; }
    }
}
