using Oblatix.CyveTor.Shared.Ioc;

namespace Oblatix.CyveTor.Client.Main.Views
{
    /// <summary>
    /// Gives views, which WPF creates, the application's container.
    /// </summary>
    public static class ViewHelper
    {
        public static IServiceLocator ServiceLocator { get; set; }
    }
}
