using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using CyveTor.Client.ServerCommunication;
using CyveTor.Client.Synchronization;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.SystemInformation;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// Builds the parts of one timeline's synchronization with a server: the local timeline in the core
	/// database, the server's copy, and the state kept per server and timeline.
	/// </summary>
	public class TimelineSynchronizationFactory
	{
		private readonly ServerHttpClientFactory _serverHttpClientFactory;
		private readonly IDeviceInfoReader _deviceInfoReader;
		private readonly DocumentDatabase _documentDatabase;
		private readonly ISqlDatabase _database;
		private readonly ISqlTimelineDatabaseProvider _timelineDatabaseProvider;
		private readonly ITimelineService _timelineService;
		/// <summary>
		/// One state handler per server and timeline pair, kept for the factory's lifetime. The key
		/// joins the server id and the timeline key with a newline, e.g. "s1" and "t1" give
		/// "s1\nt1".
		/// </summary>
		private readonly ConcurrentDictionary<string, ITimelineSynchronizationStateHandler> _stateHandlers = new ConcurrentDictionary<string, ITimelineSynchronizationStateHandler>();

		public TimelineSynchronizationFactory(ServerHttpClientFactory serverHttpClientFactory, IDeviceInfoReader deviceInfoReader, DocumentDatabase documentDatabase,
			ISqlDatabaseProvider databaseProvider, SqliteDocumentDatabaseConnectionInfoProvider connectionInfoProvider,
			ISqlTimelineDatabaseProvider timelineDatabaseProvider, ITimelineService timelineService)
		{
			_serverHttpClientFactory = serverHttpClientFactory;
			_deviceInfoReader = deviceInfoReader;
			_documentDatabase = documentDatabase;
			// The core database is resolved once, from the document database's connection info,
			// and shared by every local timeline this factory creates.
			_database = databaseProvider.GetDatabase(connectionInfoProvider.ConnectionInfo);
			_timelineDatabaseProvider = timelineDatabaseProvider;
			_timelineService = timelineService;
		}

		public ILocalTimelineSynchronizationDatabase CreateLocal(SettingsServerTimeline timeline)
		{
			// Single throws when no schema type, or more than one, has the timeline's schema name.
			var schema = ChangeLogSchemas.All.Single(s => s.Type.Name == timeline.SchemaName);
			// Waits synchronously for the device info. The environment built from it is what the
			// local database compares with a timeline's home environment.
			var environment = SystemEnvironment.CreateCurrent(SystemInfo.Current, _deviceInfoReader.GetDeviceInfoAsync(CancellationToken.None).Result);
			return new LocalTimelineSynchronizationDatabase(_documentDatabase, _database, _timelineDatabaseProvider, _timelineService, timeline.TimelineKey,
				schema, environment);
		}

		/// <summary>
		/// The server copy is reached through the server's URL and credentials.
		/// </summary>
		public IRemoteTimelineSynchronizationDatabase CreateRemote(SettingsServer server, SettingsServerTimeline timeline) =>
			new WebRemoteTimelineSynchronizationDatabase(_serverHttpClientFactory, server.Url, server.Credentials, null);

		/// <summary>
		/// Repeated calls for the same server and timeline return the same handler instance.
		/// </summary>
		public ITimelineSynchronizationStateHandler CreateHandler(SettingsServer server, SettingsServerTimeline timeline) =>
			_stateHandlers.GetOrAdd(server.Id + "\n" + timeline.TimelineKey, _ => new TimelineSynchronizationStateHandler());
	}
}
