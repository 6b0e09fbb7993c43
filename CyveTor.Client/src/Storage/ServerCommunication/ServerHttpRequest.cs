using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using CyveTor.Client.ServerCommunication;
using Newtonsoft.Json;

namespace CyveTor.Client.Storage.ServerCommunication {
    /// <summary>
    /// One request for ServerHttpClientSender, built fluently. Unless disabled, a non-success answer
    /// throws.
    /// </summary>
    public class ServerHttpRequest {
        public ServerHttpRequest(HttpMethod method, string url) {
            Method = method;
            Url = url;
        }

        /// <summary>
        /// The content is serialized to JSON with the given settings and sent as contentType.
        /// </summary>
        public ServerHttpRequest(HttpMethod method, string url, object content, string contentType, JsonSerializerSettings serializerSettings)
            : this(method, url) {
            Content = new StringContent(JsonConvert.SerializeObject(content, serializerSettings), Encoding.UTF8, contentType);
        }

        public HttpMethod Method { get; }
        public string Url { get; }
        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();
        public IServerHttpCredentials Credentials { get; private set; }
        public HttpContent Content { get; private set; }
        public bool EnsureSuccessStatusCode { get; private set; } = true;
        public bool LogFailure { get; private set; }

        public ServerHttpRequest AddHeader(KeyValuePair<string, string> header) {
            Headers.Add(header);
            return this;
        }

        /// <summary>
        /// Credentials for this request in place of the sender's.
        /// </summary>
        public ServerHttpRequest SetCredentials(IServerHttpCredentials credentials) {
            Credentials = credentials;
            return this;
        }

        /// <summary>
        /// A non-success answer comes back to the caller instead of throwing; logFailure writes it to the
        /// log as well.
        /// </summary>
        public ServerHttpRequest DisableEnsureSuccessStatusCode(bool logFailure) {
            EnsureSuccessStatusCode = false;
            LogFailure = logFailure;
            return this;
        }

        public ServerHttpRequest SetContent(HttpContent content) {
            Content = content;
            return this;
        }
    }
}
