/*
 * Runs the migrator's only supported command: for "migrate" it registers or updates the startup
 * service entry, then starts the startup services and turns the result into a process exit code, 0
 * on success and 1 otherwise. Any other command name is logged and returns 1 without starting
 * anything. Services are then stopped with a 10-second timeout, and an error while stopping is
 * only logged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.CommandLineParsing;

namespace CyveTor.Client.Win.Migrator {
	public class ApplicationController {
		private readonly StartupServiceController startupServiceController;
		private readonly CommandLineParserResult commandLineParserResult;
		private readonly IStartupServiceRegistry startupServiceRegistry;

		public ApplicationController(StartupServiceController startupServiceController, CommandLineParserResult commandLineParserResult, IStartupServiceRegistry startupServiceRegistry) {
			this.startupServiceController = startupServiceController;
			this.commandLineParserResult = commandLineParserResult;
			this.startupServiceRegistry = startupServiceRegistry;
		}

		public async Task<int> RunAsync(CancellationToken cancellationToken) {
			if(commandLineParserResult.CommandName == "migrate") {
				startupServiceRegistry.RegisterOrUpdate();
			} else {
				Logger.Error("Unknown command: " + commandLineParserResult.CommandName);
				return 1;
			}

			try {
				var startResult = await startupServiceController.StartAsync(cancellationToken).ConfigureAwait(false);
				return startResult == StartupServiceStartResult.Success ? 0 : 1;
			} finally {
				try {
					// Runs whether StartAsync succeeded, failed or threw, so the services are
					// always asked to stop.
					await startupServiceController.StopAsync(TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
				} catch(Exception exception) {
					Logger.Error(exception);
				}
			}
		}
	}
}
