namespace CyveTor.Client.Synchronization {
    /// <summary>
    /// A timeline synchronized with a server, by its schema.
    /// </summary>
    public class SettingsServerTimeline {
        public string SchemaName { get; set; }
    }
}
