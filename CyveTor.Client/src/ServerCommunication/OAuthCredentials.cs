using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// A bearer access token from the server's token endpoint.
    /// </summary>
    public class OAuthCredentials : IServerHttpCredentials {
        public OAuthCredentials(string accessToken) {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }

        /// <summary>
        /// The token travels in a header, not in the handler, so bearer senders share the cache's
        /// client for null credentials.
        /// </summary>
        public ICredentials HandlerCredentials => null;

        public void Apply(HttpRequestMessage request) {
            // It is set on each message, because every try builds a new one.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
        }
    }
}
