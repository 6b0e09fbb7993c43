using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// Publishes the device's screenshots taken since the last published one, oldest first.
	/// </summary>
	public class ScreenshotSynchronizationService
	{
		public async Task SynchronizeAsync(IRemoteScreenshotSynchronizationDatabase remote, ILocalScreenshotSynchronizationDatabase local,
			DeviceScreenshotSynchronizationStateHandler stateHandler, Func<bool> continueFunc, Action<int> progress, CancellationToken cancellationToken)
		{
			var screenshots = await local.GetScreenshotsAsync(stateHandler.LastPublishedTime, cancellationToken).ConfigureAwait(false);
			var count = 0;
			foreach (var screenshot in screenshots)
			{
				// Checked before each send. A stop leaves the remaining screenshots for the next
				// run.
				if (!continueFunc()) return;

				await remote.SendScreenshotAsync(screenshot, cancellationToken).ConfigureAwait(false);
				// Recorded only after a send succeeds, so a stop or failure resumes after the last
				// sent screenshot.
				stateHandler.LastPublishedTime = screenshot.Time;
				// Progress counts the screenshots sent so far, starting at 1.
				progress?.Invoke(++count);
			}
		}
	}
}
