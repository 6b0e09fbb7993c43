using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseBackup
{
    public interface ISqliteDatabaseBackupService
    {
        /// <summary>
        /// Copies the core database to backupPath, encrypted with password (none when empty).
        /// </summary>
        Task BackupAsync(string backupPath, string tempPath, bool overwriteOld, string password, CancellationToken cancellationToken);
    }
}
