using Oblatix.CyveTor.Common.Servers.Repositories;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Protects the passwords kept in the settings.
    /// </summary>
    public interface IPw : IPasswordEncryptor
    {
    }
}
