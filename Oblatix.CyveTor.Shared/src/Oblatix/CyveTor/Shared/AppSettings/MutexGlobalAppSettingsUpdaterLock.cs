using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Guards the settings writes of every process that keeps its settings in one folder, with a
    /// named mutex for that folder. A mutex belongs to the thread that took it, so each hold runs on
    /// a thread of its own that takes the mutex and releases it when the handle is disposed.
    /// </summary>
    public class MutexGlobalAppSettingsUpdaterLock : IGlobalAppSettingsUpdaterLock
    {
        private readonly string mutexName;

        public MutexGlobalAppSettingsUpdaterLock(string localSettingsFolder)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(localSettingsFolder.TrimEnd('\\', '/').ToLowerInvariant()));
                mutexName = "CyveTor.GlobalAppSettings." + BitConverter.ToString(hash).Replace("-", "");
            }
        }

        public Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
        {
            var acquired = new TaskCompletionSource<IDisposable>();
            var release = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                using (var mutex = new Mutex(false, mutexName))
                {
                    try
                    {
                        if (WaitHandle.WaitAny(new[] { mutex, cancellationToken.WaitHandle }) != 0)
                        {
                            acquired.TrySetCanceled();
                            return;
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // The process that held it ended without releasing it; the mutex is ours now.
                    }
                    acquired.TrySetResult(new Releaser(release));
                    release.WaitOne();
                    mutex.ReleaseMutex();
                }
                release.Dispose();
            });
            thread.IsBackground = true;
            thread.Start();
            return acquired.Task;
        }

        private sealed class Releaser : IDisposable
        {
            private ManualResetEvent release;

            public Releaser(ManualResetEvent release)
            {
                this.release = release;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref release, null)?.Set();
            }
        }
    }
}
