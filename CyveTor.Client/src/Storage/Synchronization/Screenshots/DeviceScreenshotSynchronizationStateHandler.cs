using System;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// The time of the last screenshot of this device that reached the server.
	/// </summary>
	public class DeviceScreenshotSynchronizationStateHandler
	{
		public DateTimeOffset? LastPublishedTime { get; set; }
	}
}
