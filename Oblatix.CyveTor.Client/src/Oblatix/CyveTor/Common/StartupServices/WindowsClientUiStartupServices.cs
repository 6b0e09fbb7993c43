using Oblatix.CyveTor.Client.Main.Logic;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Common.StartupServices
{
    public static class WindowsClientUiStartupServices
    {
        /// <summary>
        /// Registers the startup services of the Windows client's user interface.
        /// </summary>
        public static IStartupServiceRegistry AddWindowsClientUiServices(this IStartupServiceRegistry startupServiceRegistry)
        {
            startupServiceRegistry.RegisterOrUpdate<ApplicationControllerStartupService>();
            return startupServiceRegistry;
        }
    }
}
