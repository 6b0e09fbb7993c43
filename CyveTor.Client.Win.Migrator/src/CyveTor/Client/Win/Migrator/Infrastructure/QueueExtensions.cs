/*
 * Lazily removes up to count items from the front of a queue, stopping early once it is empty.
 * Items leave only as the caller enumerates, and a zero or negative count removes nothing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            for (var i = 0; queue.Count > 0 && i < count; i++)
                yield return queue.Dequeue();
        }

        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            for (var i = 0; i < count; i++)
            {
                // A single TryDequeue leaves no gap for another thread to empty the queue between
                // a check and the removal.
                if (!queue.TryDequeue(out var result))
                    yield break;
                yield return result;
            }
        }
    }
}
