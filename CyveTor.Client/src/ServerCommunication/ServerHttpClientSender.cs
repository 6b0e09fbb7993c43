using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.HttpRequestSending;
using CyveTor.Client.Storage.ServerCommunication;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// Sends requests with the default headers and credentials (a request may set its own), through the
    /// retry policy, and reads the answer and its JSON resource with the serializer settings.
    /// </summary>
    public class ServerHttpClientSender : IDisposable {
        /// <summary>
        /// Null credentials mean anonymous and null default headers mean none. The headers are
        /// copied to an array once.
        /// </summary>
        public ServerHttpClientSender(IServerHttpCredentials credentials, IEnumerable<KeyValuePair<string, string>> defaultRequestHeaders,
            JsonSerializerSettings serializerSettings, IServerHttpRetryPolicy retryPolicy, HttpRequestSenderCache httpRequestSenderCache) {
            _credentials = credentials ?? NoCredentials.Value;
            _defaultRequestHeaders = (defaultRequestHeaders ?? Enumerable.Empty<KeyValuePair<string, string>>()).ToArray();
            _serializerSettings = serializerSettings;
            _retryPolicy = retryPolicy;
            _httpRequestSenderCache = httpRequestSenderCache;
        }

        public async Task<ServerHttpResponse> SendAsync(ServerHttpRequest request, CancellationToken cancellationToken) {
            if (_disposed) throw new ObjectDisposedException(nameof(ServerHttpClientSender));

            // A request's own credentials replace the sender's for this call only. They also pick
            // which cached client is used.
            var credentials = request.Credentials ?? _credentials;
            var client = _httpRequestSenderCache.Get(credentials.HandlerCredentials);
            // The body is read to bytes once, up front, so every try can send a fresh copy of the
            // same bytes.
            var content = request.Content == null ? null : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            using (var message = await _retryPolicy.SendAsync(request.Method, () => {
                // A message can be sent once, so each try gets its own.
                var requestMessage = new HttpRequestMessage(request.Method, request.Url);
                // Default headers go first and the request's after. TryAddWithoutValidation adds
                // to an existing name, so a header set in both is sent with both values.
                foreach (var header in _defaultRequestHeaders.Concat(request.Headers)) {
                    requestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (content != null) {
                    requestMessage.Content = new ByteArrayContent(content);
                    // ByteArrayContent starts without headers such as Content-Type, so they are
                    // copied from the original content.
                    foreach (var header in request.Content.Headers) {
                        requestMessage.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                // Credentials are applied last, so a bearer token replaces any Authorization
                // header from the header lists.
                credentials.Apply(requestMessage);
                return client.SendAsync(requestMessage, cancellationToken);
            }, cancellationToken).ConfigureAwait(false)) {
                // The body is decoded as UTF-8 whatever charset the answer declares. An answer
                // without content gives an empty string.
                var body = message.Content == null ? string.Empty : Encoding.UTF8.GetString(await message.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                var response = new ServerHttpResponse(message.StatusCode, message.Headers, body);

                if (!response.IsSuccessStatusCode) {
                    // A required success throws and is not logged. Otherwise the failure is logged
                    // only if asked, and the response is returned.
                    if (request.EnsureSuccessStatusCode) throw new HttpStatusCodeException(response.StatusCode);
                    if (request.LogFailure) Logger.Info("{0} {1} answered {2}: {3}", request.Method, request.Url, (int) response.StatusCode, body);
                }
                return response;
            }
        }

        /// <summary>
        /// An empty or whitespace body gives default(T) with no error. Invalid JSON is not thrown:
        /// its exception comes back with the response and default(T).
        /// </summary>
        public async Task<ServerHttpResponse<T>> SendAsync<T>(ServerHttpRequest request, CancellationToken cancellationToken) {
            var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(response.Content)) return new ServerHttpResponse<T>(response, default(T), null);

            try {
                return new ServerHttpResponse<T>(response, JsonConvert.DeserializeObject<T>(response.Content, _serializerSettings), null);
            } catch (JsonException e) {
                return new ServerHttpResponse<T>(response, default(T), e);
            }
        }

        public void Dispose() {
            // The HTTP clients belong to the sender cache; this sender only stops sending.
            _disposed = true;
        }

        private readonly IServerHttpCredentials _credentials;
        private readonly KeyValuePair<string, string>[] _defaultRequestHeaders;
        private readonly JsonSerializerSettings _serializerSettings;
        private readonly IServerHttpRetryPolicy _retryPolicy;
        private readonly HttpRequestSenderCache _httpRequestSenderCache;
        private bool _disposed;
    }
}
