namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// PushOnly sends this device's timelines; Pull also brings the server's timelines into local replicas.
	/// </summary>
	public enum TimelineSynchronizationDirection
	{
		Pull,
		PushOnly
	}
}
