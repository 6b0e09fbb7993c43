using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Client.Main.Logic
{
    /// <summary>
    /// Initializes the application controller first, so that a later failing start is shut down by
    /// the controller.
    /// </summary>
    public class ApplicationControllerStartupService : IStartupService
    {
        private readonly ApplicationController applicationController;

        public ApplicationControllerStartupService(ApplicationController applicationController)
        {
            this.applicationController = applicationController;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            applicationController.Initialize();
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
