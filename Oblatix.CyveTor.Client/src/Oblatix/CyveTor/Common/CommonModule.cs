using Autofac;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Common.ErrorReports;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Registers the common services the client resolves: one instance each of the settings
    /// pieces, and the settings snapshot served by the application's GlobalAppSettings.
    /// </summary>
    public class CommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PasswordEncryptor>().As<IPasswordEncryptor>().SingleInstance();
            builder.RegisterType<MessagingSettingsSource>().SingleInstance();
            builder.RegisterType<SettingsFile>().SingleInstance();
            builder.RegisterType<ErrorReportSender>().SingleInstance();
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>());
        }
    }
}
