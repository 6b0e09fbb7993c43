using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.ServerCommunication;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;
using Oblatix.CyveTor.Shared.DeviceInformation;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// The screenshots on a server; this device's are sent under its environment id.
	/// </summary>
	public class WebRemoteScreenshotSynchronizationDatabase : IRemoteScreenshotSynchronizationDatabase
	{
		private readonly ServerHttpClientFactory _serverHttpClientFactory;
		private readonly string _serverUrl;
		private readonly IServerHttpCredentials _credentials;
		private readonly IDeviceInfoReader _deviceInfoReader;

		public WebRemoteScreenshotSynchronizationDatabase(ServerHttpClientFactory serverHttpClientFactory, string serverUrl, IServerHttpCredentials credentials,
			IDeviceInfoReader deviceInfoReader)
		{
			_serverHttpClientFactory = serverHttpClientFactory;
			_serverUrl = serverUrl;
			_credentials = credentials;
			_deviceInfoReader = deviceInfoReader;
		}

		/// <summary>
		/// Each call creates its own HTTP client and disposes it once the response is read.
		/// </summary>
		public async Task<ScreenshotResource[]> GetScreenshotsAsync(CancellationToken cancellationToken)
		{
			using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, null))
			{
				var response = await httpClient.GetScreenshotsAsync(cancellationToken).ConfigureAwait(false);
				// A response without a resource or without a list yields an empty array, so this
				// method never returns null.
				return response.Resource?.Screenshots ?? new ScreenshotResource[0];
			}
		}

		public async Task SendScreenshotAsync(ScreenshotResource screenshot, CancellationToken cancellationToken)
		{
			// The device info is read first because the screenshot is sent under this device's id,
			// not under a caller-given one.
			var deviceInfo = await _deviceInfoReader.GetDeviceInfoAsync(cancellationToken).ConfigureAwait(false);
			using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, null))
			{
				await httpClient.SendScreenshotAsync(deviceInfo.DeviceId, screenshot, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
