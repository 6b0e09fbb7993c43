/*
 * Implements the remote side of timeline synchronization over the server's V3 HTTP API. Every
 * operation runs inside a profiler scope and checks cancellation before any request. It then
 * creates a fresh ServerHttpClient from the factory with the stored URL, credentials and headers,
 * and disposes it when the call ends. One shared helper maps server timeline resources into
 * TimelineSynchronizationState, and a response with no resource becomes a null result rather than
 * an exception. Changes are converted both ways: outgoing ones to V3ChangeResource, incoming ones
 * through CreateChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.SystemInformation;
using CyveTor.Client.ServerCommunication;
using CyveTor.Client.ServerCommunication.V3.Resources;
using Shared.Storage;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Synchronization {
    public class WebRemoteTimelineSynchronizationDatabase : IRemoteTimelineSynchronizationDatabase, ITimelineSynchronizationDatabase {
        /// <summary>
        /// Only stores its arguments; no request is made until an operation runs, and the same four
        /// values build the client for every call.
        /// </summary>
        public WebRemoteTimelineSynchronizationDatabase(ServerHttpClientFactory serverHttpClientFactory, string serverUrl,
            IServerHttpCredentials credentials, KeyValuePair<string, string>[] defaultRequestHeaders) {
            _serverHttpClientFactory = serverHttpClientFactory;
            _serverUrl = serverUrl;
            _credentials = credentials;
            _defaultRequestHeaders = defaultRequestHeaders;
        }

        public async Task<TimelineSynchronizationState> CreateTimelineMasterAsync(string timelineKey, string name,
            ChangeLogSchemaType schemaType, bool isReadOnly, bool overwriteIfExists,
            CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.CreateTimelineMaster")) {
                cancellationToken.ThrowIfCancellationRequested();

                // A new client per call gives each operation its own sender, so nothing carries
                // over from one operation to the next.
                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // Only a read-only timeline gets a property, isReadOnly with the string value
                    // true; otherwise properties is null rather than an empty array.
                    var properties = isReadOnly
                        ? new[] {new V3TimelinePropertyResource {Name = "isReadOnly", Value = "true"}}
                        : null;

                    // overwriteIfExists is sent as the republish flag.
                    var result = await httpClient.PublishTimelineAsync(timelineKey, name, V3TimelineSchemaResource.Create(schemaType),
                        properties, overwriteIfExists, cancellationToken).ConfigureAwait(false);

                    // A response without a resource yields null, so callers must handle null as
                    // well as a state.
                    return result.Resource == null ? null : CreateTimelineSynchronizationState(result.Resource);
                }
            }
        }

        public async Task<TimelineSynchronizationState> GetTimelineStateAsync(string timelineKey,
            CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.GetTimelineState")) {
                cancellationToken.ThrowIfCancellationRequested();

                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // The HTTP status is not examined here; only the presence of a resource
                    // decides between a state and null.
                    var result = await httpClient.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
                    return result.Resource == null ? null : CreateTimelineSynchronizationState(result.Resource);
                }
            }
        }

        public async Task<TimelineSynchronizationState> GetServerTimelineStateAsync(string schemaName,
            CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.GetServerTimelineState")) {
                cancellationToken.ThrowIfCancellationRequested();

                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // Only the schema name filters on the server: key and environment are null and
                    // ownedOnly is false, so matching on the server's own environment happens in
                    // the lambda below.
                    var timelines = await httpClient.GetTimelinesAsync(null, false, null, schemaName, cancellationToken).ConfigureAwait(false);
                    // SingleOrDefault throws if more than one timeline matches, so the server must
                    // return at most one owned by its own environment with this schema that still
                    // accepts changes. Timelines lacking the "cyvetor/addchanges" link are
                    // skipped as not writable.
                    var timeline = timelines.Resource.Timelines.SingleOrDefault(t =>
                                                                                    t.HomeEnvironment.EnvironmentId == timelines.ServerEnvironmentId &&
                                                                                    t.Schema.Name == schemaName &&
                                                                                    t.Links.Url("cyvetor/addchanges") != null);
                    // No writable match gives null rather than an exception.
                    return timeline == null ? null : CreateTimelineSynchronizationState(timeline);
                }
            }
        }

        public async Task<TimelineSynchroniationChanges> GetNewPublicChangesAsync(string timelineKey,
            RandomSequence afterChangeId, int maxChangeCount,
            CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.GetNewPublicChanges")) {
                cancellationToken.ThrowIfCancellationRequested();

                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // A null afterChangeId is sent as a null string. The count comes from an int,
                    // so the nullable parameter is never null from here.
                    var result = await httpClient.GetChangesAsync(timelineKey, afterChangeId?.Format(), maxChangeCount, cancellationToken)
                                                 .ConfigureAwait(false);
                    // 409: the server no longer holds the change to continue after.
                    if (result.StatusCode == HttpStatusCode.Conflict) {
                        throw new TimelineSynchronizationException("Server timeline '" + timelineKey + "' holds no change " + afterChangeId?.Format() + " to continue after.");
                    }

                    // The state and the change array come from the same resource, and Select keeps
                    // the server's order of changes.
                    return result.Resource == null ? null : new TimelineSynchroniationChanges(CreateTimelineSynchronizationState(result.Resource),
                        result.Resource.Changes.Select(c => c.CreateChange()).ToArray());
                }
            }
        }

        public async Task DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.DeleteTimeline")) {
                cancellationToken.ThrowIfCancellationRequested();

                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // The response is discarded and its status is not checked here.
                    await httpClient.DeleteTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public async Task<TimelineSynchronizationState> AddPublicChangesAsync(string timelineKey, ChangeLogSchemaType schemaType,
            string expectedEnvironmentId,
            RandomSequence expectedLastChangeId, Change[] changes, string publicChangeLogLockKey,
            CancellationToken cancellationToken) {
            using (Profiler.Task("WebRemoteTimelineSynchronizationDatabase.AddPublicChanges")) {
                cancellationToken.ThrowIfCancellationRequested();
                // Any non-null lock key throws before a client is created, so callers must pass
                // null.
                if (publicChangeLogLockKey != null) {
                    throw new NotImplementedException("Public change lock key not supported.");
                }

                using (var httpClient = _serverHttpClientFactory.CreateHttpClient(_serverUrl, _credentials, _defaultRequestHeaders)) {
                    // The expected environment and last change id travel with the changes, and a
                    // null last change id is sent as null. changes must not be null, because
                    // Select on a null array throws ArgumentNullException.
                    var resource = new V3ChangesPostRequestResource {
                        Schema = V3TimelineSchemaResource.Create(schemaType),
                        ExpectedEnvironmentId = expectedEnvironmentId,
                        ExpectedLastChangeId = expectedLastChangeId?.Format(),
                        Changes = changes.Select(V3ChangeResource.Create).ToArray(),
                    };
                    var response = await httpClient.SendChangesAsync(timelineKey, resource, cancellationToken).ConfigureAwait(false);
                    // Same rule as the other calls: no resource in the response means a null
                    // state.
                    return response.Resource == null ? null : CreateTimelineSynchronizationState(response.Resource);
                }
            }
        }

        public Task UnlockPublicIfLockedAsync(string timelineKey, string lockKey, CancellationToken cancellationToken) {
            throw new NotImplementedException();
        }

        private readonly ServerHttpClientFactory _serverHttpClientFactory;
        private readonly string _serverUrl;
        private readonly IServerHttpCredentials _credentials;
        /// <summary>
        /// The factory merges these with freshly read system headers on every call, so device info
        /// is looked up again for each operation.
        /// </summary>
        private readonly KeyValuePair<string, string>[] _defaultRequestHeaders;

        /// <summary>
        /// Copies the home environment into a new SystemEnvironment holding only its id and device
        /// name. Both change ids go through RandomSequence.Parse and the update protocol through
        /// TimelineUpdateProtocolParser. The two literal arguments are the same for every server
        /// timeline.
        /// </summary>
        private static TimelineSynchronizationState CreateTimelineSynchronizationState(TimelineResource timeline) => new TimelineSynchronizationState(
            timeline.TimelineKey,
            timeline.Name,
            new SystemEnvironment {
                EnvironmentId = timeline.HomeEnvironment.EnvironmentId,
                DeviceName = timeline.HomeEnvironment.DeviceName
            },
            timeline.Schema.CreateSchemaType(),
            RandomSequence.Parse(timeline.LastChangeId),
            0,
            RandomSequence.Parse(timeline.LastGarbageCollectedChangeId),
            true,
            TimelineUpdateProtocolParser.Parse(timeline.UpdateProtocol)
        );
    }
}
