namespace CyveTor.Client.ServerCommunication.V2.Resources {
    /// <summary>
    /// The user's tag combination list on the server and the entity tag of its version.
    /// </summary>
    public class TagCombinationListResource {
        public string ETag { get; set; }
        public string[] TagCombinations { get; set; }
    }
}
