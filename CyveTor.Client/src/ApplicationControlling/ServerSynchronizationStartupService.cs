using System;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Synchronization;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.ApplicationControlling
{
	/// <summary>
	/// Starts the synchronization with the server the settings name, and on stop waits a while for
	/// the running jobs to end.
	/// </summary>
	public class ServerSynchronizationStartupService : IStartupService
	{
		private static readonly TimeSpan StopWaitTimeout = TimeSpan.FromSeconds(5);
		private readonly ServerSynchronizationService _serverSynchronizationService;
		private readonly GlobalAppSettings _globalAppSettings;

		public ServerSynchronizationStartupService(ServerSynchronizationService serverSynchronizationService, GlobalAppSettings globalAppSettings)
		{
			_serverSynchronizationService = serverSynchronizationService;
			_globalAppSettings = globalAppSettings;
		}

		public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
		{
			// Started on the thread pool: the application blocks its UI thread until the start
			// ends, and the jobs must not wait for that thread.
			await Task.Run(() => _serverSynchronizationService.SynchronizeAsync(() => _globalAppSettings.GetSnapshot().GetServer())).ConfigureAwait(false);
			return StartupServiceStartResult.Success;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return _serverSynchronizationService.WaitForSynchronizationToCompleteAsync(StopWaitTimeout, cancellationToken);
		}
	}
}
