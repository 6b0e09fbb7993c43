/*
 * Uses Newtonsoft.Json to turn ChangeValues into a flat JSON object and back. WriteJson writes
 * each key as a property. ReadJson loads the object into a dictionary, keyed by property name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Databases.Timelines
{
    /// <summary>
    /// Writes an entity's values (ChangeValues) as a JSON object of name/value pairs and reads them back,
    /// nested values kept as JSON for ChangeValues.GetValue to convert.
    /// </summary>
    public class EntityValuesConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ChangeValues);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var pair in (ChangeValues) value)
            {
                writer.WritePropertyName(pair.Key);
                // The value goes through the caller's serializer, so its settings and converters
                // apply to nested values.
                serializer.Serialize(writer, pair.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null for the whole object gives null, not an empty ChangeValues.
            if (reader.TokenType == JsonToken.Null) return null;

            var values = new Dictionary<string, object>();
            foreach (var property in JObject.Load(reader).Properties())
            {
                var value = property.Value as JValue;
                // A primitive such as 5 becomes its CLR value (a long, as Json.NET reads
                // integers); an object or array stays a JToken.
                values[property.Name] = value != null ? value.Value : property.Value;
            }
            return new ChangeValues(values);
        }
    }
}
