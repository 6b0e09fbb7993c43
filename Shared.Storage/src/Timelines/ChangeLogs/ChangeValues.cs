using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The values of an entity by property name.
    /// </summary>
    public class ChangeValues : IReadOnlyDictionary<string, object>
    {
        private readonly Dictionary<string, object> _values;

        public ChangeValues(IDictionary<string, object> values)
        {
            _values = values == null ? new Dictionary<string, object>() : new Dictionary<string, object>(values);
        }

        /// <summary>
        /// The value converted to T; default(T) when there is no value of that name. Values read
        /// back from JSON are converted the way JSON reads them.
        /// </summary>
        public T GetValue<T>(string name)
        {
            if (!_values.TryGetValue(name, out var value) || value == null)
                return default(T);
            if (value is T typed)
                return typed;

            return (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
        }

        public object this[string key] => _values[key];

        public IEnumerable<string> Keys => _values.Keys;

        public IEnumerable<object> Values => _values.Values;

        public int Count => _values.Count;

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
