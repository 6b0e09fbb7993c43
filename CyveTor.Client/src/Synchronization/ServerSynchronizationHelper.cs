namespace CyveTor.Client.Synchronization
{
	public static class ServerSynchronizationHelper
	{
		/// <summary>
		/// The key of one synchronization job: server, entity type and schema name (none for screenshots).
		/// </summary>
		public static string GetSynchronizationEntityKey(string serverId, SynchronizationEntityType entityType, string schemaName) =>
			serverId + "/" + entityType + "/" + schemaName;
	}
}
