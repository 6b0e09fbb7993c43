using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.ApplicationControlling
{
	/// <summary>
	/// Adds the client's own startup services after those the application registered, and starts
	/// them all. Every await leaves the caller's context, because the application blocks its UI
	/// thread on RunAsync and ExitAsync.
	/// </summary>
	public class ClientApplicationController : IApplicationController
	{
		private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);
		private readonly StartupServiceController _startupServiceController;
		private readonly IStartupServiceRegistry _startupServiceRegistry;

		public ClientApplicationController(StartupServiceController startupServiceController, IStartupServiceRegistry startupServiceRegistry)
		{
			_startupServiceController = startupServiceController;
			_startupServiceRegistry = startupServiceRegistry;
		}

		public async Task<bool> RunAsync(string[] args)
		{
			_startupServiceRegistry.RegisterOrUpdate<DatabaseUpdateStartupService>();
			_startupServiceRegistry.RegisterOrUpdate<ServerSynchronizationStartupService>();

			ApplicationLog.WriteInfo("Starting with arguments: " + string.Join(" ", args ?? new string[0]));
			var result = await _startupServiceController.StartAsync(CancellationToken.None).ConfigureAwait(false);
			return result == StartupServiceStartResult.Success;
		}

		public Task ExitAsync()
		{
			return _startupServiceController.StopAsync(StopTimeout, CancellationToken.None);
		}
	}
}
