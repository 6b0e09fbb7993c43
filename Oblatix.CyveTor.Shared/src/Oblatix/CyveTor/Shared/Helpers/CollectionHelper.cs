using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class CollectionHelper
    {
        public static IEnumerable<T> AppendItem<T>(this IEnumerable<T> items, T item)
        {
            return items.Concat(new[] { item });
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            return items.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        /// <summary>
        /// The value of the key, or the default of the type when the key is missing or null.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return key != null && dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        /// <summary>
        /// The numbers from start to end, both included.
        /// </summary>
        public static IEnumerable<int> Through(this int start, int end)
        {
            return Enumerable.Range(start, end - start + 1);
        }
    }
}
