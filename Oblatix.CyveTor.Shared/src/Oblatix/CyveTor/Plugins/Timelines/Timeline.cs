using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Plugins.Timelines
{
    /// <summary>
    /// A timeline the user added; the settings of its plug-in live in the property bag, under string keys.
    /// Values read back from storage come as JSON text and are turned into the type asked for.
    /// </summary>
    public abstract class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;

        protected Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
            TimelineKey = Guid.NewGuid().ToString("N");
            Properties = new Dictionary<string, object>();
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; set; }

        public string GenericTypeName { get; }

        public string TimelineKey { get; set; }

        /// <summary>
        /// The title the user gave; empty when none was given.
        /// </summary>
        public string DisplayName { get; set; }

        public string DefaultDisplayName => getDefaultDisplayName(this);

        public string Description { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public string LastError { get; set; }

        public IDictionary<string, object> Properties { get; }

        protected T GetPropertyValueOrDefault<T>(string key)
        {
            object value;
            if (!Properties.TryGetValue(key, out value) || value == null)
                return default(T);
            if (value is T)
                return (T)value;
            var text = value as string;
            return text != null ? JsonConvert.DeserializeObject<T>(text) : JToken.FromObject(value).ToObject<T>();
        }

        public void SetPropertyValue(string key, object value)
        {
            Properties[key] = value;
        }
    }
}
