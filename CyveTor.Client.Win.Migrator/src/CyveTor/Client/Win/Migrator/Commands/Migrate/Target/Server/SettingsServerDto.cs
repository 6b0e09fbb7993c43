namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// A synchronization server taken over into the client's settings; Active marks the preferred one.
    /// </summary>
    public class SettingsServerDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string User { get; set; }
        public bool Active { get; set; }
        public object Settings { get; set; }
    }
}
