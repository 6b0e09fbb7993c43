using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Shared.Storage.DocumentCaching
{
    /// <summary>
    /// Keeps documents by id with the time each was last put in; Age is the time since then.
    /// </summary>
    public class TimestampedDocumentWithAgeCache<T>
    {
        private readonly Func<T, string> _getId;
        private readonly ConcurrentDictionary<string, Entry> _entries = new ConcurrentDictionary<string, Entry>();

        public TimestampedDocumentWithAgeCache(Func<T, string> getId)
        {
            _getId = getId;
        }

        public Entry[] GetAllEntries()
        {
            return _entries.Values.ToArray();
        }

        public T[] GetAll()
        {
            return _entries.Values.Select(e => e.Document).ToArray();
        }

        /// <summary>
        /// Returns null when the id is not cached.
        /// </summary>
        public Entry GetEntry(string id)
        {
            return _entries.TryGetValue(id, out var entry) ? entry : null;
        }

        public void Update(T document)
        {
            _entries[_getId(document)] = new Entry(document, DateTime.UtcNow);
        }

        /// <summary>
        /// Removes the entry when it is at least minAge old; TimeSpan.Zero removes it always.
        /// </summary>
        public void Delete(string id, TimeSpan minAge)
        {
            if (_entries.TryGetValue(id, out var entry) && entry.Age >= minAge)
                _entries.TryRemove(id, out _);
        }

        public class Entry
        {
            private readonly DateTime _cachedUtcTime;

            public T Document { get; }

            public TimeSpan Age => DateTime.UtcNow - _cachedUtcTime;

            public Entry(T document, DateTime cachedUtcTime)
            {
                Document = document;
                _cachedUtcTime = cachedUtcTime;
            }
        }
    }
}
