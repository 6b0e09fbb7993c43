namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A synchronization server the old client was connected to.
    /// </summary>
    public class SourceServer
    {
        /// <summary>
        /// The type is immutable: all five values, the password included, are fixed here.
        /// </summary>
        public SourceServer(int id, string serverName, string serverUrl, string serverUser, string serverPassword)
        {
            Id = id;
            ServerName = serverName;
            ServerUrl = serverUrl;
            ServerUser = serverUser;
            ServerPassword = serverPassword;
        }

        public int Id { get; }
        public string ServerName { get; }
        public string ServerUrl { get; }
        public string ServerUser { get; }
        public string ServerPassword { get; }
    }
}
