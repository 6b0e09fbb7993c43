using System;
using System.Collections;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Settings as key/value pairs. An instance never changes: With and Update return a copy that
    /// holds the new value, so a settings object handed out stays as it was.
    /// </summary>
    public class DynamicSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values;

        public DynamicSettings()
            : this(new Dictionary<string, object>(StringComparer.Ordinal))
        {
        }

        private DynamicSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public IEnumerable<string> Keys => values.Keys;

        public DynamicSettings With(string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var copy = new Dictionary<string, object>(values, StringComparer.Ordinal);
            copy[key] = value;
            return new DynamicSettings(copy);
        }

        public DynamicSettings Update(string key, object value)
        {
            return With(key, value);
        }

        public bool TryGetValue(string key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
