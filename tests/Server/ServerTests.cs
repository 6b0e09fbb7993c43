using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CyveTor.Client;
using CyveTor.Client.Licensing;
using CyveTor.Client.ServerCommunication;
using CyveTor.Client.Storage.ServerCommunication;
using CyveTor.Client.Storage.Synchronization;
using CyveTor.Client.Storage.Synchronization.Screenshots;
using CyveTor.Client.Synchronization;
using CyveTor.Client.TagCombinations;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.Http;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Xunit;

namespace CyveTor.Tests.Server
{
    /// <summary>
    /// The client's server jobs against the synchronization server replacement (stubs/SyncServer) on this
    /// machine; each device is a container joined as the program joins it, over its own data folder.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly List<string> _folders = new List<string>();

        public void Dispose()
        {
            // Servers and containers are disposed first, and only then are the folders deleted.
            _disposables.ForEach(d => d.Dispose());
            _folders.Where(Directory.Exists).ToList().ForEach(f => Directory.Delete(f, true));
        }

        private SyncServer.SyncServer StartServer(string scheme)
        {
            // Port 0 makes the system pick a free port. The listener is stopped again so the
            // server can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            // The only account on the server. The tests log in as alice with this password.
            var server = new SyncServer.SyncServer("http://127.0.0.1:" + port + "/", scheme, new Dictionary<string, string> {{"alice", "secret"}});
            server.Start();
            _disposables.Add(server);
            return server;
        }

        private IContainer CreateDevice(string deviceId)
        {
            // Each device has its own data folder under the temp path.
            var folder = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
            _folders.Add(folder);
            var settings = new GlobalAppSettings();
            settings.AddSource(new MemorySettingsSource(new DynamicSettings().With("TimelineDataPath", folder)));

            var builder = new ContainerBuilder();
            // Also registered as itself, so a test can resolve GlobalAppSettings and add sources
            // to it later.
            builder.RegisterInstance(settings).AsSelf().As<IGlobalAppSettingsSnapshot>();
            DatabaseServiceProviderAttribute.RegisterServices(builder, typeof(SqliteDocumentDatabaseServiceProvider).Assembly, "SQLite");
            builder.RegisterModule<ClientStorageServerCommunicationModule>();
            // The device id becomes the environment id, which is why a pulled timeline shows
            // "device-a" as its home.
            builder.RegisterInstance<IDeviceInfoReader>(new Device(deviceId));
            var container = builder.Build();
            _disposables.Add(container);
            // The databases are updated before the container is returned.
            container.Resolve<DatabaseUpdater>().UpdateDatabases();
            return container;
        }

        private static Task<SettingsServer> LoginAsync(IContainer device, string url, string password) =>
            device.Resolve<TestServerConnection>().GetServerCredentialsAsync(url, "alice", password, None);

        [Fact]
        public async Task BearerLoginGivesATokenAndAWrongPasswordIsInvalidCredentials()
        {
            var server = StartServer("bearer");
            var device = CreateDevice("device-a");

            var settingsServer = await LoginAsync(device, server.Url, "secret");
            // With bearer login the access token is kept and the password is not.
            Assert.NotNull(settingsServer.AccessToken);
            Assert.Null(settingsServer.Password);
            Assert.Equal(HttpStatusCode.OK, (await device.Resolve<ServerHttpClientFactory>().CreateHttpClient(server.Url, settingsServer.Credentials, null)
                .GetHomeAsync(None)).StatusCode);

            var exception = await Assert.ThrowsAsync<CyveTorAuthenticationException>(() => LoginAsync(device, server.Url, "wrong"));
            Assert.Equal(HttpAuthenticationStatus.InvalidCredentials, exception.Status);
        }

        [Fact]
        public async Task NtlmLoginKeepsThePasswordAndAWrongPasswordIsInvalidCredentials()
        {
            var server = StartServer("ntlm");
            var device = CreateDevice("device-a");

            var settingsServer = await LoginAsync(device, server.Url, "secret");
            // With NTLM login the password is kept and there is no token.
            Assert.Equal("secret", settingsServer.Password);
            Assert.Null(settingsServer.AccessToken);

            var exception = await Assert.ThrowsAsync<CyveTorAuthenticationException>(() => LoginAsync(device, server.Url, "wrong"));
            Assert.Equal(HttpAuthenticationStatus.InvalidCredentials, exception.Status);
        }

        [Fact]
        public async Task ChangesPushedByOneDeviceArePulledIntoAnotherDevicesReplica()
        {
            var server = StartServer("bearer");
            var deviceA = CreateDevice("device-a");
            var deviceB = CreateDevice("device-b");
            var settingsServer = await LoginAsync(deviceA, server.Url, "secret");
            // The id is set before the server is stored as a setting.
            settingsServer.Id = "server-1";
            var timeline = new SettingsServerTimeline {TimelineKey = "documents-a", SchemaName = ChangeLogSchemas.Document.Type.Name};

            settingsServer.Timelines = new[] {timeline};
            // Saved as the server setting, where the program reads its server from.
            var settings = deviceA.Resolve<GlobalAppSettings>();
            // Added after the data-path source. A later source overrides an earlier one, so this
            // one takes effect.
            settings.AddSource(new MemorySettingsSource(new DynamicSettings().With(SettingsServerExtensions.ServerSettingKey, settingsServer)));
            var remote = deviceA.Resolve<TimelineSynchronizationFactory>().CreateRemote(settingsServer, timeline);

            // Without a licence the service synchronizes nothing; it is one instance for the container.
            Assert.False(License.Current.SupportsAllFeatures());
            var synchronizationService = deviceA.Resolve<ServerSynchronizationService>();
            Assert.Same(synchronizationService, deviceA.Resolve<ServerSynchronizationService>());
            // The server is read from a fresh snapshot on every call, not captured once.
            await synchronizationService.SynchronizeAsync(() => settings.GetSnapshot().GetServer());
            // Completes within the time limit even though nothing was synchronized, and the server
            // still has no state for the timeline.
            Assert.True(await synchronizationService.WaitForSynchronizationToCompleteAsync(TimeSpan.FromSeconds(5), None));
            Assert.Null(await remote.GetTimelineStateAsync("documents-a", None));

            // Device A writes its timeline as the program does, then pushes it.
            var first = RandomSequence.Create();
            // Two changes in sequence, first and first.Next(). They create folders 1 and 2 with
            // keys "folder0" and "folder1".
            var changes = new[] {first, first.Next()}.Select((id, i) => new Change(id, ChangeType.Create, EntityTypes.Folder, i + 1, null,
                DateTimeOffset.Now, new ChangeValues(new Dictionary<string, object> {{"Key", "folder" + i}}), null)).ToArray();
            await deviceA.Resolve<ITimelineService>().AddChangesAsync(new Timeline("documents-a", "documents-a", "Documents", ChangeLogSchemas.Document, null),
                changes, null, null, false, None);
            await SynchronizeAsync(deviceA, settingsServer, timeline, TimelineSynchronizationDirection.PushOnly);

            // After the push, the server's last change is the second one.
            Assert.Equal(changes[1].ChangeId, (await remote.GetTimelineStateAsync("documents-a", None)).LastChangeId);

            // Device B, another environment, pulls it into a replica.
            await SynchronizeAsync(deviceB, settingsServer, timeline, TimelineSynchronizationDirection.Pull);
            var local = deviceB.Resolve<TimelineSynchronizationFactory>().CreateLocal(timeline);
            // A null after-id reads from the start, taking at most 10 changes.
            var pulled = await local.GetNewPublicChangesAsync("documents-a", null, 10, None);
            Assert.Equal(changes.Select(c => c.ChangeId), pulled.Changes.Select(c => c.ChangeId));
            Assert.Equal("folder1", pulled.Changes[1].NewValues.GetValue<string>("Key"));
            Assert.Equal("device-a", pulled.TimelineSynchronizationState.HomeEnvironment.EnvironmentId);

            // A push built on a stale last change is turned down, and so is a pull after a change the server lacks.
            var stale = await Assert.ThrowsAsync<HttpStatusCodeException>(() => remote.AddPublicChangesAsync("documents-a", ChangeLogSchemas.Document.Type,
                "device-a", first, new[] {changes[0]}, null, None));
            Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
            // (9, 9) is a change the server never received, so a pull after it fails.
            await Assert.ThrowsAsync<TimelineSynchronizationException>(() => remote.GetNewPublicChangesAsync("documents-a", new RandomSequence(9, 9), 10, None));
        }

        private static Task SynchronizeAsync(IContainer device, SettingsServer server, SettingsServerTimeline timeline, TimelineSynchronizationDirection direction)
        {
            var factory = device.Resolve<TimelineSynchronizationFactory>();
            return device.Resolve<TimelineSynchronizationService>().SynchronizeAsync(factory.CreateRemote(server, timeline), factory.CreateLocal(timeline),
                factory.CreateHandler(server, timeline), direction, 1, false, null, () => true, null, None);
        }

        [Fact]
        public async Task ScreenshotsArePublishedOnceAndListed()
        {
            var server = StartServer("bearer");
            var device = CreateDevice("device-a");
            var settingsServer = await LoginAsync(device, server.Url, "secret");
            var folder = Path.Combine(device.Resolve<IGlobalAppSettingsSnapshot>().TimelineDataPath, "Screenshots");
            Directory.CreateDirectory(folder);
            // A PNG signature and IHDR header of a 3 x 2 picture.
            File.WriteAllBytes(Path.Combine(folder, "shot.png"), new byte[] {137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 3, 0, 0, 0, 2});

            var factory = device.Resolve<ScreenshotSynchronizationFactory>();
            var remote = factory.CreateRemote(settingsServer);
            // Runs twice. The second run must not publish again, since exactly one screenshot is
            // listed afterwards.
            for (var i = 0; i < 2; i++)
            {
                await device.Resolve<ScreenshotSynchronizationService>().SynchronizeAsync(remote, factory.CreateLocal(), factory.CreateStateHandler(), () => true, null, None);
            }

            var screenshot = Assert.Single(await remote.GetScreenshotsAsync(None));
            Assert.Equal("device-a", screenshot.EnvironmentId);
            // The size comes from the header written above.
            Assert.Equal(new[] {3, 2}, new[] {screenshot.Width, screenshot.Height});
            Assert.Equal("png", screenshot.Format);
        }

        [Fact]
        public async Task ATagCombinationListIsStoredPublishedAndReadBack()
        {
            var server = StartServer("bearer");
            var device = CreateDevice("device-a");
            var settingsServer = await LoginAsync(device, server.Url, "secret");
            var database = device.Resolve<ITagCombinationListDatabase>();
            var saved = await database.SaveTagCombinationListAsync(new TagCombinationList
            {
                TagCombinationListId = 1,
                TagCombinations = new[] {new TagCombination {Tags = new[] {"client", "meeting"}, Notes = "weekly"}}
            }, None);

            using (var client = device.Resolve<ServerHttpClientFactory>().CreateHttpClient(server.Url, settingsServer.Credentials, null))
            {
                // Each combination is sent as one string, with its tags joined by commas.
                var published = await client.PublishTagCombinationListAsync(saved.TagCombinations.Select(c => string.Join(",", c.Tags)).ToArray(), None);
                var read = await client.GetTagCombinationListAsync(null, None);
                Assert.Equal(new[] {"client,meeting"}, read.Resource.TagCombinations);
                // Asking again with the current ETag returns 304 Not Modified, with no body.
                Assert.Equal(HttpStatusCode.NotModified, (await client.GetTagCombinationListAsync(published.Resource.ETag, None)).StatusCode);

                // The list remembers the server's version it matches; a save from an older revision is refused.
                saved.CacheTimestamp = read.Resource.ETag;
                var updated = await database.SaveTagCombinationListAsync(saved, None);
                // The stored value equals the ETag returned by the publish.
                Assert.Equal(published.Resource.ETag, (await database.GetTagCombinationListAsync(updated.TagCombinationListId, None)).CacheTimestamp);
                // A fresh random timestamp does not match the stored one, so the save is refused.
                await Assert.ThrowsAsync<System.Data.DBConcurrencyException>(() => database.SaveTagCombinationListAsync(new TagCombinationList
                {
                    TagCombinationListId = updated.TagCombinationListId, Timestamp = RandomSequence.Create().Format()
                }, None));
            }
        }

        private class Device : IDeviceInfoReader
        {
            private readonly string _id;

            public Device(string id)
            {
                _id = id;
            }

            public Task<DeviceInfo> GetDeviceInfoAsync(CancellationToken cancellationToken) => Task.FromResult(new DeviceInfo(_id, "Device " + _id));
        }
    }
}
