/*
 * Builds ServerHttpClient instances that share one URL cache, retry policy, sender cache and
 * header source. Each client gets its own server URL, credentials and caller headers, and every
 * client gets the same static JSON settings.
 */
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.HttpRequestSending;

namespace CyveTor.Client.ServerCommunication {
    public class ServerHttpClientFactory {
        public ServerHttpClientFactory(UrlCache urlCache, ServerHttpHeaders serverHttpHeaders, IServerHttpRetryPolicy serverHttpRetryPolicy,
            HttpRequestSenderCache httpRequestSenderCache) {
            _urlCache = urlCache;
            _serverHttpHeaders = serverHttpHeaders;
            _serverHttpRetryPolicy = serverHttpRetryPolicy;
            _httpRequestSenderCache = httpRequestSenderCache;
        }

        public ServerHttpClient CreateHttpClient(string serverUrl, IServerHttpCredentials credentials,
            KeyValuePair<string, string>[] defaultRequestHeaders) {
            // A null array counts as empty. Caller headers come first, then system headers, and
            // Concat keeps both entries when names repeat. ToArray runs Enumerate, and with it the
            // device lookup, once per client: 2 caller headers and 5 system values give a 7-entry
            // array.
            var headers = (defaultRequestHeaders ?? Enumerable.Empty<KeyValuePair<string, string>>()).Concat(_serverHttpHeaders.Enumerate()).ToArray();
            return new ServerHttpClient(serverUrl, credentials, headers, ServerHttpSettings.SerializerSettings, _serverHttpRetryPolicy,
                _httpRequestSenderCache, _urlCache);
        }

        private readonly UrlCache _urlCache;
        private readonly ServerHttpHeaders _serverHttpHeaders;
        private readonly IServerHttpRetryPolicy _serverHttpRetryPolicy;
        private readonly HttpRequestSenderCache _httpRequestSenderCache;
    }
}
