using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Oblatix.CyveTor.Shared.HttpCommunication;

namespace CyveTor.Client.HttpRequestSending {
    /// <summary>
    /// One HttpClient per kind of Windows credentials, shared by every sender, so connections (and an
    /// NTLM-authenticated connection) are reused between requests.
    /// </summary>
    public class HttpRequestSenderCache {
        /// <summary>
        /// The lock makes this safe across threads. The first caller for a key builds the client
        /// and later callers get the same one. Clients are never removed or disposed here.
        /// </summary>
        public HttpClient Get(ICredentials credentials) {
            var key = Key(credentials);
            lock (_clients) {
                HttpClient client;
                if (!_clients.TryGetValue(key, out client)) {
                    client = new HttpClient(HttpClientHandlerFactory.Create(credentials));
                    _clients[key] = client;
                }
                return client;
            }
        }

        /// <summary>
        /// Null credentials get a key of their own. Anything not a NetworkCredential, and the
        /// default credentials, share "default". The newlines keep the fields apart, so domain "a"
        /// with user "bc" differs from "ab" with "c".
        /// </summary>
        private static string Key(ICredentials credentials) {
            if (credentials == null) return "";
            var network = credentials as NetworkCredential;
            if (network == null || ReferenceEquals(credentials, CredentialCache.DefaultCredentials)) return "default";
            return "ntlm\n" + network.Domain + "\n" + network.UserName + "\n" + network.Password;
        }

        private readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();
    }
}
