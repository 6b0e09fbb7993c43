namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// One name-value pair, both plain strings.
    /// </summary>
    public class V3TimelinePropertyResource {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
