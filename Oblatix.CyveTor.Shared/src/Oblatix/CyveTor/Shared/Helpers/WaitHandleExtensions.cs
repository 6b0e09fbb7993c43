using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Sets the event; an event already disposed is left alone.
        /// </summary>
        public static void SafeSet(this ManualResetEvent manualResetEvent)
        {
            try
            {
                manualResetEvent.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Resets the event; a disposed event is left alone.
        /// </summary>
        public static void SafeReset(this ManualResetEvent manualResetEvent)
        {
            try
            {
                manualResetEvent.Reset();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// True when the handle was signalled before the timeout; cancellation throws.
        /// </summary>
        public static async Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>();
            // Runs once: signalled gives true, timed out gives false. TrySet because cancellation
            // may have ended the task first.
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => completion.TrySetResult(!timedOut), null, timeout, true);
            try
            {
                using (cancellationToken.Register(() => completion.TrySetCanceled()))
                {
                    return await completion.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // In finally so the pool wait is dropped on cancellation too.
                registration.Unregister(null);
            }
        }
    }
}
