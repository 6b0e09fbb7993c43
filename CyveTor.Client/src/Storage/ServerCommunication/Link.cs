namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// A link of a resource: its relation name and its target.
    /// </summary>
    public class Link {
        public string Rel { get; set; }
        public string Href { get; set; }
    }
}
