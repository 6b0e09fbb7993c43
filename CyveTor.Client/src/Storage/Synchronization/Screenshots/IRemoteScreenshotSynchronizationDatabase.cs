using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// The server's screenshots.
	/// </summary>
	public interface IRemoteScreenshotSynchronizationDatabase
	{
		Task<ScreenshotResource[]> GetScreenshotsAsync(CancellationToken cancellationToken);

		/// <summary>
		/// One screenshot per call. The service sends them in order and records each one after its
		/// send.
		/// </summary>
		Task SendScreenshotAsync(ScreenshotResource screenshot, CancellationToken cancellationToken);
	}
}
