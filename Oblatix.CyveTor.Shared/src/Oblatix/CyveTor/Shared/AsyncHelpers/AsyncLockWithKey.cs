using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AsyncHelpers
{
    /// <summary>
    /// One asynchronous lock per key. A reentrant lock lets the flow that holds a key take it again (the
    /// holder is followed through the async call chain); a non-reentrant one makes it wait like anyone else.
    /// </summary>
    public class AsyncLockWithKey
    {
        private readonly bool _reentrant;
        /// <summary>
        /// Entries exist only while some caller holds or waits for the key; every access goes under
        /// lock(_entries).
        /// </summary>
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        /// <summary>
        /// Identifies the calling async flow; child tasks of the flow see the same object.
        /// </summary>
        private readonly AsyncLocal<object> _owner = new AsyncLocal<object>();

        public AsyncLockWithKey(bool reentrant)
        {
            _reentrant = reentrant;
        }

        public Task<IDisposable> LockAsync(string key)
        {
            // Set outside an async method, so the owner stays with the caller's flow.
            if (_owner.Value == null) _owner.Value = new object();
            return LockAsync(key, _owner.Value);
        }

        private async Task<IDisposable> LockAsync(string key, object owner)
        {
            Entry entry;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out entry)) _entries[key] = entry = new Entry();
                // Counted before the wait, so a release meanwhile cannot drop the entry a waiter
                // is queued on.
                entry.Users++;
                if (_reentrant && entry.Owner == owner)
                {
                    entry.Depth++;
                    // A reentrant taking skips the semaphore, so its releaser must not release it.
                    return new Releaser(this, key, entry, false);
                }
            }

            await entry.Semaphore.WaitAsync().ConfigureAwait(false);
            lock (_entries)
            {
                entry.Owner = owner;
                entry.Depth = 1;
            }
            return new Releaser(this, key, entry, true);
        }

        private void Release(string key, Entry entry, bool outer)
        {
            lock (_entries)
            {
                entry.Users--;
                entry.Depth--;
                // Only the taking that went through the semaphore clears the owner and frees it.
                if (outer)
                {
                    entry.Owner = null;
                    entry.Semaphore.Release();
                }
                if (entry.Users == 0) _entries.Remove(key);
            }
        }

        private class Entry
        {
            public readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
            public object Owner;
            public int Depth;
            public int Users;
        }

        private class Releaser : IDisposable
        {
            private readonly AsyncLockWithKey _lock;
            private readonly string _key;
            private readonly Entry _entry;
            private readonly bool _outer;
            private int _disposed;

            public Releaser(AsyncLockWithKey @lock, string key, Entry entry, bool outer)
            {
                _lock = @lock;
                _key = key;
                _entry = entry;
                _outer = outer;
            }

            public void Dispose()
            {
                // Disposing twice releases once.
                if (Interlocked.Exchange(ref _disposed, 1) == 0) _lock.Release(_key, _entry, _outer);
            }
        }
    }
}
