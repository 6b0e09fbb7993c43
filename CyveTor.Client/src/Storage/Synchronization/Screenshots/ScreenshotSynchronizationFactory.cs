using System.IO;
using CyveTor.Client.ServerCommunication;
using CyveTor.Client.Synchronization;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DeviceInformation;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// Builds the parts of a screenshot synchronization: the screenshots folder beside the timeline data,
	/// a server's screenshots, and the one state of this device.
	/// </summary>
	public class ScreenshotSynchronizationFactory
	{
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly ServerHttpClientFactory _serverHttpClientFactory;
		private readonly IDeviceInfoReader _deviceInfoReader;
		/// <summary>
		/// One state handler lives for the factory's lifetime. Every synchronization shares it, so
		/// the last published time carries over between runs.
		/// </summary>
		private readonly DeviceScreenshotSynchronizationStateHandler _stateHandler = new DeviceScreenshotSynchronizationStateHandler();

		public ScreenshotSynchronizationFactory(GlobalAppSettings globalAppSettings, ServerHttpClientFactory serverHttpClientFactory, IDeviceInfoReader deviceInfoReader)
		{
			_globalAppSettings = globalAppSettings;
			_serverHttpClientFactory = serverHttpClientFactory;
			_deviceInfoReader = deviceInfoReader;
		}

		public ILocalScreenshotSynchronizationDatabase CreateLocal() =>
			new LocalDiskScreenshotSynchronizationDatabase(Path.Combine(_globalAppSettings.GetSnapshot().TimelineDataPath, "Screenshots"));

		public IRemoteScreenshotSynchronizationDatabase CreateRemote(SettingsServer server) =>
			new WebRemoteScreenshotSynchronizationDatabase(_serverHttpClientFactory, server.Url, server.Credentials, _deviceInfoReader);

		public DeviceScreenshotSynchronizationStateHandler CreateStateHandler() => _stateHandler;
	}
}
