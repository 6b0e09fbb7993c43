using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class EnumerableHelper
    {
        /// <summary>
        /// Splits the items into arrays of at most batchSize items, in order.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int batchSize)
        {
            // Checked on first enumeration, not at the call, since this is an iterator.
            if (batchSize < 1)
                throw new ArgumentOutOfRangeException(nameof(batchSize));

            var batch = new List<T>(batchSize);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    // Copied because the list is reused for the next batch.
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }

            // Five items in batches of 2 give 2, 2, 1; no items give no batch.
            if (batch.Count > 0)
                yield return batch.ToArray();
        }

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
