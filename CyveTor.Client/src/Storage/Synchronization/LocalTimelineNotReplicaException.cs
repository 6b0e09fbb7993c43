using System;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// The local timeline under the key of a server timeline is not a replica of it.
	/// </summary>
	[Serializable]
	public class LocalTimelineNotReplicaException : TimelineSynchronizationException
	{
		public LocalTimelineNotReplicaException(string timelineKey)
			: base("Local timeline '" + timelineKey + "' is not a replica of the server timeline.")
		{
		}
	}
}
