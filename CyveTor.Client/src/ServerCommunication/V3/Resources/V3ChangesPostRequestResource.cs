namespace CyveTor.Client.ServerCommunication.V3.Resources {
    /// <summary>
    /// Changes to append; the server turns them down (409) unless its timeline still has the expected home
    /// environment and last change id.
    /// </summary>
    public class V3ChangesPostRequestResource {
        public V3TimelineSchemaResource Schema { get; set; }
        public string ExpectedEnvironmentId { get; set; }
        public string ExpectedLastChangeId { get; set; }
        public V3ChangeResource[] Changes { get; set; }
    }
}
