/*
 * One shared JSON setup handed to every client the factory creates: null members are dropped,
 * dates parse as DateTimeOffset, and entity values go through EntityValuesConverter.
 */
using Newtonsoft.Json;
using Shared.Storage.Databases.Timelines;

namespace CyveTor.Client.ServerCommunication {
    public static class ServerHttpSettings {
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings {
            NullValueHandling = NullValueHandling.Ignore, DateParseHandling = DateParseHandling.DateTimeOffset,
            Converters = new JsonConverter[] {new EntityValuesConverter()}
        };
    }
}
