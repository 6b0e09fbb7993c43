using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseEncryption
{
    public interface ISqliteDatabaseEncryptionService
    {
        Task<bool> CheckPasswordAsync(string password, CancellationToken cancellationToken);

        /// <summary>
        /// The two flags choose which of the core and reports databases are encrypted with
        /// newPassword.
        /// </summary>
        Task EncryptAsync(string newPassword, bool encryptCoreDatabase, bool encryptReportsDatabase, CancellationToken cancellationToken);
    }
}
