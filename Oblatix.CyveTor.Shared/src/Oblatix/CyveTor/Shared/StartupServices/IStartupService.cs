using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// A service the StartupServiceController starts at application start and stops at its end.
    /// </summary>
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }
}
