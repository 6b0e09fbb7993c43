using Newtonsoft.Json;

namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// The token endpoint's answer to a resource owner password credentials grant (OAuth 2 field names).
    /// </summary>
    public class V3RopcgResponseResource {
        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
