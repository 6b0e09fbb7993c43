using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.DatabaseInitialization;

namespace CyveTor.Client.ApplicationControlling
{
	/// <summary>
	/// Creates the client's databases, or brings them to their newest version, before any service
	/// uses them.
	/// </summary>
	public class DatabaseUpdateStartupService : IStartupService
	{
		private readonly DatabaseUpdater _databaseUpdater;

		public DatabaseUpdateStartupService(DatabaseUpdater databaseUpdater)
		{
			_databaseUpdater = databaseUpdater;
		}

		public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
		{
			_databaseUpdater.UpdateDatabases();
			return Task.FromResult(StartupServiceStartResult.Success);
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
