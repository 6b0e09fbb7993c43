using System;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// The screenshots this device took.
	/// </summary>
	public interface ILocalScreenshotSynchronizationDatabase
	{
		/// <summary>
		/// The screenshots taken after the given time (all when null), with their images, oldest first.
		/// </summary>
		Task<ScreenshotResource[]> GetScreenshotsAsync(DateTimeOffset? takenAfter, CancellationToken cancellationToken);
	}
}
