using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds every pair; a key already present throws, as Add does.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
                dictionary.Add(item.Key, item.Value);
        }
    }
}
