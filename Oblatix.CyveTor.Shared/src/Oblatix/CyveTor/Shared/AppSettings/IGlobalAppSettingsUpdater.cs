using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Collects setting changes and saves them together; disposing it ends the update.
    /// </summary>
    public interface IGlobalAppSettingsUpdater : IDisposable
    {
        void SetValue(string key, object value);

        Task SaveAsync(CancellationToken cancellationToken);
    }
}
