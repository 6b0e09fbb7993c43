/*
 * Wraps a server's v3 HTTP API. Each call builds a request through CreateApiRequest, which adds
 * the vendor Accept header and, when a body is given, serializes it with the shared serializer
 * settings, then hands it to the injected sender. Most data calls first fetch the home resource at
 * the server URL and follow a named link from it, so the server chooses the actual endpoints.
 * Per-timeline links ("self", getchanges, addchanges) live in the shared UrlCache, keyed by server
 * URL and timeline key. Cached links are tried first; on failure the code looks the timeline up
 * again and stores the link anew. Authentication probes send requests to the server URL and read
 * the scheme from the WWW-Authenticate header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;
using CyveTor.Client.ServerCommunication.V3.Resources;
using CyveTor.Client.Storage.ServerCommunication;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;
using Newtonsoft.Json;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.ServerCommunication.V3
{
    public class ServerApiV3
    {
        /// <summary>
        /// The same vendor media type serves as the Accept value on every request and as the
        /// content type of serialized request bodies.
        /// </summary>
        private static readonly string ApiContentType = "application/vnd.cyvetor.v3+json";
        private static readonly KeyValuePair<string, string> ApiAcceptHeader = new KeyValuePair<string, string>("Accept", ApiContentType);

        private readonly ServerHttpClientSender _sender;
        private readonly string _serverUrl;
        /// <summary>
        /// Shared link cache. Entries are keyed by _serverUrl, timeline key and link relation, so
        /// several servers can share one cache without collisions.
        /// </summary>
        private readonly UrlCache _urlCache;

        public ServerApiV3(ServerHttpClientSender sender, string serverUrl, UrlCache urlCache)
        {
            // serverUrl must be non-null because every request URL and every cache key in this
            // class is derived from it.
            if (serverUrl == null) throw new ArgumentNullException("serverUrl");

            _sender    = sender;
            _serverUrl = serverUrl;
            _urlCache  = urlCache;
        }

        /// <summary>
        /// Sends an anonymous request to the server URL and reads the challenge scheme from the 401
        /// reply.
        /// </summary>
        public async Task<string> GetAuthenticationTypeAsync(CancellationToken cancellationToken)
        {
            var response = await _sender.SendAsync(CreateApiRequest(HttpMethod.Get, _serverUrl).SetCredentials(NoCredentials.Value).DisableEnsureSuccessStatusCode(false),
                                                   cancellationToken).ConfigureAwait(false);
            // Any status other than 401 throws, including 200 from a server that needs no login,
            // so a result only ever comes from a challenge. The result is the lowercased first
            // token of the header, or null when the header is absent.
            if (response.StatusCode != HttpStatusCode.Unauthorized) throw new HttpStatusCodeException(response.StatusCode);

            return GetAuthenticationType(response.Headers);
        }

        /// <summary>
        /// Tries the home request with NTLM credentials. A 200 means they were accepted; a 401 is
        /// split by the scheme the server still asks for; any other status throws.
        /// </summary>
        public async Task<HttpAuthenticationResult> AuthenticateNtlmAsync(ICredentials credentials, CancellationToken cancellationToken)
        {
            if (credentials == null) throw new ArgumentNullException("credentials");

            var response = await _sender.SendAsync(CreateApiRequest(HttpMethod.Get, _serverUrl).SetCredentials(new NtlmCredentials(credentials)).DisableEnsureSuccessStatusCode(false),
                                                   cancellationToken).ConfigureAwait(false);
            if (response.StatusCode.IsAnyOf(HttpStatusCode.OK, HttpStatusCode.Unauthorized) == false) throw new HttpStatusCodeException(response.StatusCode);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return new HttpAuthenticationResult(HttpAuthenticationStatus.Success, HttpAuthenticationMethods.Ntlm);
            }
            else
            {
                // A 401 that still challenges with ntlm means the credentials were rejected. A
                // challenge for any other scheme means this server does not use NTLM at all.
                var authenticationType = GetAuthenticationType(response.Headers);
                return authenticationType == HttpAuthenticationMethods.Ntlm
                    ? new HttpAuthenticationResult(HttpAuthenticationStatus.InvalidCredentials, authenticationType)
                    : new HttpAuthenticationResult(HttpAuthenticationStatus.UnsupportedAuthenticationMethod, authenticationType);
            }
        }

        /// <summary>
        /// Runs the OAuth password grant in two requests. First an anonymous home request must come
        /// back 401 with a bearer challenge; then the token link found in that 401 body is posted
        /// to.
        /// </summary>
        public async Task<OAuthHttpAuthenticationResult> AuthenticateOAuthAsync(string username, string password, CancellationToken cancellationToken)
        {
            if (username == null) throw new ArgumentNullException("username");
            if (password == null) throw new ArgumentNullException("password");

            var response = await _sender.SendAsync<HomeResource>(CreateApiRequest(HttpMethod.Get, _serverUrl)
                                                    .SetCredentials(NoCredentials.Value)
                                                    .DisableEnsureSuccessStatusCode(false),
                                                   cancellationToken)
                                        .ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized) throw new HttpStatusCodeException(response.StatusCode);

            var authenticationType = GetAuthenticationType(response.Headers);
            // The scheme is checked before the body, so a non-bearer server yields
            // UnsupportedAuthenticationMethod even when its body could not be deserialized.
            if (authenticationType != HttpAuthenticationMethods.Bearer) return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.UnsupportedAuthenticationMethod, authenticationType, null);

            if (response.ResourceDeserializationException != null) throw new InvalidOperationException("Error deserializing http content", response.ResourceDeserializationException);

            // The 401 reply still carries a HomeResource body, and the token endpoint is taken
            // from its links rather than built from the server URL.
            var getTokenUrl = response.Resource.Links.Url("cyvetor/token");
            if (getTokenUrl == null) throw new InvalidOperationException("Token url not found.");

            // Username and password are URL-encoded so that "&" or "=" inside them cannot split
            // the form fields; for example "a&b" is sent as "a%26b". A null encoding leaves
            // StringContent on its default UTF-8.
            var getTokenContent = new StringContent($"grant_type=password&username={QueryStringHelper.UrlEncode(username)}&password={QueryStringHelper.UrlEncode(password)}", encoding: null, mediaType: MediaTypes.FormUrlEncoded);
            var getTokenRequest = CreateApiRequest(HttpMethod.Post, getTokenUrl)
                                  .SetCredentials(NoCredentials.Value)
                                  .DisableEnsureSuccessStatusCode(false)
                                  .SetContent(getTokenContent);
            var getTokenResponse = await _sender.SendAsync<V3RopcgResponseResource>(getTokenRequest, cancellationToken).ConfigureAwait(false);

            // Only 200 (token issued) and 400 (grant refused) are expected from the token
            // endpoint; anything else throws.
            if (getTokenResponse.StatusCode.IsAnyOf(HttpStatusCode.OK, HttpStatusCode.BadRequest) == false) throw new HttpStatusCodeException(getTokenResponse.StatusCode);

            if (getTokenResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                // When the 400 body did not deserialize, Resource?.Error... yields a null bool?.
                // Null compared with false is false, so no exception is thrown and the 400 is
                // reported as invalid credentials.
                if (getTokenResponse.Resource?.Error.EqualsIgnoringCase("invalid_grant") == false) throw new InvalidOperationException("Unknown error: " + getTokenResponse.Resource?.Error);

                return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.InvalidCredentials, authenticationType, null);
            }
            else
            {
                // A 200 without a token is treated as a protocol error rather than as a successful
                // login.
                if (getTokenResponse.Resource?.Token == null) throw new InvalidOperationException("Token not received");

                return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.Success, authenticationType, getTokenResponse.Resource?.Token);
            }
        }

        /// <summary>
        /// Checks a stored bearer token. An anonymous request confirms that the server uses bearer
        /// auth, then the same URL is requested with the token. The status of the first response is
        /// not checked; only its challenge header is read.
        /// </summary>
        public async Task<OAuthHttpAuthenticationResult> TestOAuthAsync(string authenticationToken, CancellationToken cancellationToken)
        {
            if (authenticationToken == null) throw new ArgumentNullException("authenticationToken");

            var cyveTorWellKnownRequest = CreateApiRequest(HttpMethod.Get, _serverUrl)
                                            .SetCredentials(NoCredentials.Value)
                                            .DisableEnsureSuccessStatusCode(false);
            var wellKnownResponse = await _sender.SendAsync<HomeResource>(cyveTorWellKnownRequest, cancellationToken).ConfigureAwait(false);

            var authenticationType = GetAuthenticationType(wellKnownResponse.Headers);
            // Without a WWW-Authenticate header the type is null, so a server that does not
            // challenge is reported as unsupported here.
            if (authenticationType != HttpAuthenticationMethods.Bearer) return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.UnsupportedAuthenticationMethod, authenticationType, null);

            var testGetTimelinesRequest = CreateApiRequest(HttpMethod.Get, _serverUrl)
                                          .SetCredentials(new OAuthCredentials(authenticationToken))
                                          .DisableEnsureSuccessStatusCode(false);
            var authTestResponse = await _sender.SendAsync<HomeResource>(testGetTimelinesRequest, cancellationToken).ConfigureAwait(false);

            // Only a 401 marks the token as rejected. Every other status that reaches this point
            // returns Success, with the token passed back unchanged.
            if (authTestResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.InvalidCredentials, authenticationType, null);
            }
            else
            {
                return new OAuthHttpAuthenticationResult(HttpAuthenticationStatus.Success, authenticationType, authenticationToken);
            }
        }

        /// <summary>
        /// Unlike the probes above, no credentials are set on this request, so the sender's own
        /// handling applies. Nearly every data call below starts here to find its link.
        /// </summary>
        public Task<ServerHttpResponse<HomeResource>> GetHomeAsync(CancellationToken cancellationToken)
        {
            var request = CreateApiRequest(HttpMethod.Get, _serverUrl);
            return _sender.SendAsync<HomeResource>(request, cancellationToken);
        }

        /// <summary>
        /// Follows the home resource's timelines link and adds the filters as query parameters. For
        /// example, ownedOnly false is sent as "False", since bool.ToString() is capitalised.
        /// </summary>
        public async Task<ServerHttpResponse<TimelinesResource>> GetTimelinesAsync(string timelineKey, bool ownedOnly, string environmentId, string schemaName, CancellationToken cancellationToken)
        {
            var home = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var timelinesUrl = home.Resource.Links.Url("cyvetor/timelines");
            if (timelinesUrl == null) throw new InvalidOperationException("Timelines link not present.");

            var urlBuilder = new UriBuilder(timelinesUrl)
                             .WithQueryParameter("timelineKey", timelineKey)
                             .WithQueryParameter("ownedOnly", ownedOnly.ToString())
                             .WithQueryParameter("environmentId", environmentId)
                             .WithQueryParameter("schemaName", schemaName);
            var request = CreateApiRequest(HttpMethod.Get, urlBuilder.ToString());
            return await _sender.SendAsync<TimelinesResource>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tries the cached "self" link first. On a miss it lists timelines filtered by key and
        /// picks the exact match. SingleOrDefault throws if two entries share the key and gives
        /// null if none does; a null comes back as a response with a null Resource, which callers
        /// must check.
        /// </summary>
        public async Task<ServerHttpResponse<TimelineResource>> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
        {
            var cachedResponse = await TryGetTimelineFromCachedUrlAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            if (cachedResponse != null) return cachedResponse;

            var response = await GetTimelinesAsync(timelineKey, false, null, null, cancellationToken).ConfigureAwait(false);

            var timeline = response.Resource.Timelines.SingleOrDefault(t => t.TimelineKey == timelineKey);
            // Only a found timeline has its self link cached, so a missing key never leaves a
            // cache entry.
            if (timeline != null) _urlCache.AddTimelineUrl(_serverUrl, timelineKey, "self", timeline.Links.Url("self"));

            return response.WithResource(timeline);
        }

        public async Task<ServerHttpResponse> DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken)
        {
            var timelineResponse = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            // Deletion needs the timeline's own self link, so the timeline is resolved first,
            // through the cache or the list, and an absent one is an error.
            if (timelineResponse?.Resource == null) throw new InvalidOperationException("Timeline " + timelineKey + " not found on server '" + _serverUrl + "'.");

            return await _sender.SendAsync(CreateApiRequest(HttpMethod.Delete, timelineResponse.Resource.Links.Url("self")), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes a timeline through the home resource's timelines link. A null timelineKey asks
        /// the server to create a tag timeline, and servers whose version lacks direct creation are
        /// sent down a separate creation endpoint.
        /// </summary>
        public async Task<ServerHttpResponse<TimelineResource>> PublishTimeline(string timelineKey, string name, V3TimelineSchemaResource schema, V3TimelinePropertyResource[] properties, bool republish, CancellationToken cancellationToken)
        {
            var home                = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var timelinesPublishUrl = home.Resource.Links.Url("cyvetor/timelines");
            if (timelinesPublishUrl == null) throw new InvalidOperationException("Cannot publish timelines to selected server.");

            // schema is dereferenced here, so it must be non-null whenever timelineKey is null.
            if (timelineKey == null && schema.Name != ChangeLogSchemas.Tag.Type.Name)
            {
                throw new InvalidOperationException("Only server tag timelines are supported.");
            }

            // Feature gating for a null key. If the server supports CreateServerTagTimeline,
            // execution falls through to the normal publish with a null key. Otherwise it must at
            // least support ServerTagTimeline, which uses the endpoint below, or the call throws
            // with the minimum version required.
            if (timelineKey == null && ServerFeatures.SupportsFeature(ServerFeatures.CreateServerTagTimeline, home.ServerVersion) == false)
            {
                if (ServerFeatures.SupportsFeature(ServerFeatures.ServerTagTimeline, home.ServerVersion) == false)
                {
                    throw new ServerVersionNotSupportedException("Server does not support creating server timelines from remote device.", ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.CreateServerTagTimeline));
                }

                // Appending "/" makes the server URL act as a directory, so the relative path is
                // added beneath it. A server URL ending in "/app" gives
                // ".../app/personal/dayview/createservertagtimeline/"; without the slash the "app"
                // segment would be replaced.
                var createServerTagUrl = new Uri(new Uri(_serverUrl + "/"), new Uri("./personal/dayview/createservertagtimeline/", UriKind.Relative)).AbsoluteUri;

                ServerHttpResponse<dynamic> createServerTagResponse;
                // On android the POST carries an empty-string body through the content overload,
                // which also sets the API content type. Elsewhere the POST has no body.
                if (SystemInfo.Current.OperatingSystem == "android")
                {
                    createServerTagResponse = await _sender.SendAsync<dynamic>(CreateApiRequest(HttpMethod.Post, createServerTagUrl, string.Empty), cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    createServerTagResponse = await _sender.SendAsync<dynamic>(CreateApiRequest(HttpMethod.Post, createServerTagUrl), cancellationToken).ConfigureAwait(false);
                }

                // The reply is read dynamically, and only its "timelineKey" member is used. The
                // new timeline is then fetched by key, which also caches its self link.
                var createdTimelineKey = createServerTagResponse.Resource["timelineKey"].ToString();
                return await GetTimelineAsync(createdTimelineKey, cancellationToken).ConfigureAwait(false);
            }

            // This body is serialized with the API content type and posted to the home resource's
            // timelines link. Republish is passed through to the server unchanged.
            var request = new TimelineResource
            {
                TimelineKey = timelineKey,
                Name = name,
                Schema = schema,
                UpdateProtocol = "Changes",
                Properties = properties,
                Republish = republish
            };
            return await _sender.SendAsync<TimelineResource>(CreateApiRequest(HttpMethod.Post, timelinesPublishUrl, request), cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerHttpResponse<TimelineResource>> GetChangesAsync(string timelineKey, string afterChangeId, int? maxChangeCount, CancellationToken cancellationToken)
        {
            // A cached getchanges link skips the timeline lookup; the fallback path below stores it.
            var cachedUrl = _urlCache.GetTimelineUrl(_serverUrl, timelineKey, "cyvetor/getchanges");
            // Any failure on the cached link, including one thrown from GetChangesFromUrlAsync, is
            // logged and the lookup below is tried. A 409 comes back as a normal response and so
            // never reaches this catch.
            if (cachedUrl != null)
            {
                try
                {
                    return await GetChangesFromUrlAsync(cachedUrl, afterChangeId, maxChangeCount, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }

            var timelineResponse = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            if (timelineResponse.Resource == null) throw new InvalidOperationException("Timeline not found: " + timelineKey);

            cachedUrl = timelineResponse.Resource.Links.Url("cyvetor/getchanges");
            if (cachedUrl == null) throw new InvalidOperationException("Timeline '" + timelineKey + "' does not contain get changes link.");

            // The link is written back into the cache so that the next call can skip the timeline
            // lookup.
            _urlCache.AddTimelineUrl(_serverUrl, timelineKey, "cyvetor/getchanges", cachedUrl);
            return await GetChangesFromUrlAsync(timelineResponse.Resource.Links.Url("cyvetor/getchanges"), afterChangeId, maxChangeCount, cancellationToken)
                       .ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a batch of changes, preferring the cached addchanges link and otherwise resolving
        /// it from the timeline resource, in the same way as GetChangesAsync.
        /// </summary>
        public async Task<ServerHttpResponse<TimelineResource>> SendChangesAsync(string timelineKey, V3ChangesPostRequestResource changes, CancellationToken cancellationToken)
        {
            var cachedUrl = _urlCache.GetTimelineUrl(_serverUrl, timelineKey, "cyvetor/addchanges");
            if (cachedUrl != null)
            {
                try
                {
                    return await _sender.SendAsync<TimelineResource>(CreateApiRequest(HttpMethod.Post, cachedUrl, changes), cancellationToken).ConfigureAwait(false);
                }
                // A turned-down batch (409) or a cancelled send is not sent again through the lookup.
                catch (Exception e) when (!(e is OperationCanceledException) && (e as HttpStatusCodeException)?.StatusCode != HttpStatusCode.Conflict)
                {
                    ApplicationLog.WriteError(e);
                }
            }

            var timelineResponse = await GetTimelineAsync(timelineKey, cancellationToken);
            if (timelineResponse.Resource == null) throw new InvalidOperationException("Timeline not found: " + timelineKey);

            cachedUrl = timelineResponse.Resource.Links.Url("cyvetor/addchanges");
            if (cachedUrl == null) throw new InvalidOperationException("Timeline '" + timelineKey + "' does not contain add changes link.");

            // The resolved link replaces the cache entry before the post, so it is kept even if
            // this post then fails.
            _urlCache.AddTimelineUrl(_serverUrl, timelineKey, "cyvetor/addchanges", cachedUrl);
            return await _sender.SendAsync<TimelineResource>(CreateApiRequest(HttpMethod.Post, cachedUrl, changes), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null, rather than throwing, when the server exposes no environments link.
        /// Callers must therefore handle a null response.
        /// </summary>
        public async Task<ServerHttpResponse<V3EnvironmentsResource>> GetEnvironmentsAsync(bool ownedOnly, CancellationToken cancellationToken)
        {
            var home            = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var environmentsUrl = home.Resource.Links.Url("cyvetor/environments");
            if (environmentsUrl == null) return null;

            var urlBuilder = new UriBuilder(environmentsUrl).WithQueryParameter("ownedOnly", ownedOnly.ToString());

            return await _sender.SendAsync<V3EnvironmentsResource>(CreateApiRequest(HttpMethod.Get, urlBuilder.ToString()), cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerHttpResponse<V3EnvironmentPostResource>> PostEnvironmentAsync(V3EnvironmentPostResource postResource, CancellationToken cancellationToken)
        {
            var home            = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var environmentsUrl = home.Resource.Links.Url("cyvetor/environments");
            if (environmentsUrl == null) throw new InvalidOperationException("Environments link not present.");

            return await _sender.SendAsync<V3EnvironmentPostResource>(CreateApiRequest(HttpMethod.Post, environmentsUrl, postResource), cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerHttpResponse<ScreenshotsResource>> GetScreenshotsAsync(CancellationToken cancellationToken)
        {
            var home           = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var screenshotsUrl = home.Resource.Links.Url("cyvetor/screenshots");
            if (screenshotsUrl == null) throw new InvalidOperationException("Screenshots link not present.");

            return await _sender.SendAsync<ScreenshotsResource>(CreateApiRequest(HttpMethod.Get, screenshotsUrl), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads one screenshot. Its metadata goes in the query string of the screenshots link
        /// extended by environmentId, and the raw image bytes form the body.
        /// </summary>
        public async Task<ServerHttpResponse<ScreenshotResource>> SendScreenshotAsync(string environmentId, ScreenshotResource screenshot, CancellationToken cancellationToken)
        {
            var home           = await GetHomeAsync(cancellationToken).ConfigureAwait(false);
            var screenshotsUrl = home.Resource.Links.Url("cyvetor/screenshots");
            if (screenshotsUrl == null) throw new InvalidOperationException("Screenshots link not present.");

            var url = new UriBuilder(screenshotsUrl + "/" + environmentId)
                      .WithQueryParameter("time", screenshot.Time.FormatIso8601())
                      .WithQueryParameter("width", screenshot.Width.ToString())
                      .WithQueryParameter("height", screenshot.Height.ToString())
                      .WithQueryParameter("sequence", screenshot.Sequence.ToString());

            // The image bytes are sent as-is rather than serialized, which is why this request is
            // not built by CreateApiRequest.
            var content = new ByteArrayContent(screenshot.Image);
            // The media type is the API vendor prefix plus the image format, for example
            // "application/vnd.cyvetor.v3+png" for a Format of "png".
            content.Headers.Add("Content-Type", "application/vnd.cyvetor.v3+" + screenshot.Format);

            // The Accept header is added by hand here to match the requests that CreateApiRequest
            // builds.
            var request = new ServerHttpRequest(HttpMethod.Post, url.ToString()).AddHeader(ApiAcceptHeader).SetContent(content);

            return await _sender.SendAsync<ScreenshotResource>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Requests changes after afterChangeId, with at most maxChangeCount of them. A null
        /// maxChangeCount becomes a null parameter value through ?.ToString().
        /// </summary>
        private async Task<ServerHttpResponse<TimelineResource>> GetChangesFromUrlAsync(string changesUrl, string afterChangeId, int? maxChangeCount, CancellationToken cancellationToken)
        {
            var uriBuilder = new UriBuilder(changesUrl).WithQueryParameter("afterChangeId", afterChangeId).WithQueryParameter("maxChangeCount", maxChangeCount?.ToString());
            var request    = CreateApiRequest(HttpMethod.Get, uriBuilder.ToString()).DisableEnsureSuccessStatusCode(true);
            var response   = await _sender.SendAsync<TimelineResource>(request, cancellationToken).ConfigureAwait(false);
            // A 409 is handed back as a normal response for the caller to inspect. Every other
            // status is checked by EnsureSuccessStatusCode, which turns failures into exceptions.
            if (response.StatusCode == HttpStatusCode.Conflict) return response;

            response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// Returns null both on a cache miss and on any failure of the cached request.
        /// GetTimelineAsync reads null as "look it up".
        /// </summary>
        private async Task<ServerHttpResponse<TimelineResource>> TryGetTimelineFromCachedUrlAsync(string timelineKey, CancellationToken cancellationToken)
        {
            var cachedUrl = _urlCache.GetTimelineUrl(_serverUrl, timelineKey, "self");
            if (cachedUrl == null) return null;

            try
            {
                return await _sender.SendAsync<TimelineResource>(CreateApiRequest(HttpMethod.Get, cachedUrl), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                // A failed cached link is dropped so that the next call goes straight to the
                // lookup instead of retrying it.
                _urlCache.RemoveTimelineUrl(_serverUrl, timelineKey, "self");
            }

            return null;
        }

        private static string GetAuthenticationType(HttpHeaders headers)
        {
            // Returns null when the header is missing; only the first header value is looked at.
            if (headers.TryGetValues("WWW-Authenticate", out var values) == false) return null;

            return GetAuthenticationType(values.FirstOrDefault());
        }

        /// <summary>
        /// Takes the scheme as the text before the first space or comma, trimmed and lowercased.
        /// For example "Bearer realm=x" gives "bearer", "Negotiate, NTLM" gives "negotiate", and a
        /// bare "NTLM" gives "ntlm".
        /// </summary>
        private static string GetAuthenticationType(string wwwAuthenticateHeaderValue)
        {
            var indexOfSeparator = wwwAuthenticateHeaderValue.IndexOfAny(new[] {' ', ','});
            if (indexOfSeparator != -1)
                return wwwAuthenticateHeaderValue.Substring(0, indexOfSeparator).Trim().ToLowerInvariant();
            else
                return wwwAuthenticateHeaderValue.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Request without a body; only the vendor Accept header is added.
        /// </summary>
        private ServerHttpRequest CreateApiRequest(HttpMethod method, string url) => new ServerHttpRequest(method, url).AddHeader(ApiAcceptHeader);

        /// <summary>
        /// Request whose content object is serialized with the shared serializer settings and sent
        /// with the vendor content type, plus the same Accept header.
        /// </summary>
        private ServerHttpRequest CreateApiRequest(HttpMethod method, string url, object content) => new ServerHttpRequest(method, url, content, ApiContentType, ServerHttpSettings.SerializerSettings).AddHeader(ApiAcceptHeader);
    }
}
