using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Guards the writes to the global app settings; the returned handle releases the lock.
    /// </summary>
    public interface IGlobalAppSettingsUpdaterLock
    {
        Task<IDisposable> AcquireAsync(CancellationToken cancellationToken);
    }
}
