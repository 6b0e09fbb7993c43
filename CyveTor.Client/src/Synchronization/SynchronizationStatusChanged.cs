using System;

namespace CyveTor.Client.Synchronization
{
	/// <summary>
	/// A change in a synchronization job of a server: a timeline (by schema name) or the screenshots.
	/// Progress counts the items synchronized so far.
	/// </summary>
	public class SynchronizationStatusChanged
	{
		public SynchronizationStatusChanged(string serverId, SynchronizationEntityType entityType, string schemaName,
			SynchronizationStatusChangeType changeType, int? progress = null, Exception exception = null)
		{
			ServerId = serverId;
			EntityType = entityType;
			SchemaName = schemaName;
			ChangeType = changeType;
			Progress = progress;
			Exception = exception;
		}

		public string ServerId { get; }
		public SynchronizationEntityType EntityType { get; }
		public string SchemaName { get; }
		public SynchronizationStatusChangeType ChangeType { get; }
		public int? Progress { get; }
		public Exception Exception { get; }
	}
}
