using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.ServerCommunication.V2.Resources;
using CyveTor.Client.Storage.ServerCommunication;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;

namespace CyveTor.Client.ServerCommunication.V2 {
    /// <summary>
    /// The older API, at fixed addresses under the server URL: the tag combination list, a timeline's
    /// activities and the client state.
    /// </summary>
    public class ServerApiV2 {
        private static readonly string ApiContentType = "application/json";
        private static readonly KeyValuePair<string, string> ApiAcceptHeader = new KeyValuePair<string, string>("Accept", ApiContentType);

        private readonly ServerHttpClientSender _sender;
        private readonly string _serverUrl;
        private readonly UrlCache _urlCache;

        public ServerApiV2(ServerHttpClientSender sender, string serverUrl, UrlCache urlCache) {
            // Trailing slashes are trimmed so the fixed "/v2/..." paths never double the slash. A
            // server URL ending in "/" gives ".../v2/tagcombinations".
            if (serverUrl == null) throw new ArgumentNullException("serverUrl");

            _sender = sender;
            _serverUrl = serverUrl.TrimEnd('/');
            _urlCache = urlCache;
        }

        /// <summary>
        /// With the entity tag of the list held, an unchanged list comes back as 304 with no resource; a
        /// user without a list gets 404.
        /// </summary>
        public async Task<ServerHttpResponse<TagCombinationListResource>> GetTagCombinationListAsync(string etag, CancellationToken cancellationToken) {
            // Status checking is off in the sender so 304 and 404 reach this method, which throws
            // for any other status.
            var request = new ServerHttpRequest(HttpMethod.Get, _serverUrl + "/v2/tagcombinations").AddHeader(ApiAcceptHeader).DisableEnsureSuccessStatusCode(false);
            // Without an entity tag the full list is always requested.
            if (etag != null) request.AddHeader(new KeyValuePair<string, string>("If-None-Match", etag));

            var response = await _sender.SendAsync<TagCombinationListResource>(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode.IsAnyOf(HttpStatusCode.OK, HttpStatusCode.NotModified, HttpStatusCode.NotFound) == false) throw new HttpStatusCodeException(response.StatusCode);
            return response;
        }

        public Task<ServerHttpResponse<TagCombinationListResource>> PublishTagCombinationListAsync(string[] tagCombinations, CancellationToken cancellationToken) {
            var content = new TagCombinationListResource {TagCombinations = tagCombinations};
            return _sender.SendAsync<TagCombinationListResource>(CreateApiRequest(HttpMethod.Post, _serverUrl + "/v2/tagcombinations", content), cancellationToken);
        }

        public Task<ServerHttpResponse<V2TimelineResource>> GetActivitiesAsync(string timelineKey, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken) {
            // The key is escaped as one path segment. From and to become ISO 8601 with an offset,
            // and an Unspecified DateTime is taken as local time.
            var url = new UriBuilder(_serverUrl + "/v2/timelines/" + Uri.EscapeDataString(timelineKey) + "/activities")
                      .WithQueryParameter("from", new DateTimeOffset(fromTime).FormatIso8601())
                      .WithQueryParameter("to", new DateTimeOffset(toTime).FormatIso8601());
            // Both activity methods send the same request. GetUpdatedActivitiesAsync takes a ready
            // URL.
            return GetUpdatedActivitiesAsync(url.ToString(), cancellationToken);
        }

        public Task<ServerHttpResponse<V2TimelineResource>> GetUpdatedActivitiesAsync(string url, CancellationToken cancellationToken) =>
            _sender.SendAsync<V2TimelineResource>(new ServerHttpRequest(HttpMethod.Get, url).AddHeader(ApiAcceptHeader), cancellationToken);

        public Task<ServerHttpResponse> PublishClientStateAsync(ClientStateResource clientState, CancellationToken cancellationToken) =>
            _sender.SendAsync(CreateApiRequest(HttpMethod.Post, _serverUrl + "/v2/clientstate", clientState), cancellationToken);

        /// <summary>
        /// API bodies go out as JSON with the shared serializer settings, and the request asks for
        /// JSON back.
        /// </summary>
        private ServerHttpRequest CreateApiRequest(HttpMethod method, string url, object content) =>
            new ServerHttpRequest(method, url, content, ApiContentType, ServerHttpSettings.SerializerSettings).AddHeader(ApiAcceptHeader);
    }
}
