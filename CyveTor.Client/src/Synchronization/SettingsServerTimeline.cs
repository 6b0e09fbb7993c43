namespace CyveTor.Client.Synchronization {
    /// <summary>
    /// A timeline synchronized with a server: its key and the name of its schema type.
    /// </summary>
    public class SettingsServerTimeline {
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
    }
}
