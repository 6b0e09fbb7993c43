namespace CyveTor.Client.Synchronization {
    /// <summary>
    /// A standard server takes this device's timelines; a backup server also gives back what it holds.
    /// </summary>
    public enum SettingsServerType {
        Standard,
        Backup
    }
}
