using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;
using Shared.Storage;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// One timeline of the local storage: its change log (written through the timeline service, read from
	/// the change-log tables) and, for a replica, the document naming its home environment. A timeline
	/// without that document is this device's own.
	/// </summary>
	public class LocalTimelineSynchronizationDatabase : ILocalTimelineSynchronizationDatabase
	{
		private readonly DocumentDatabase _documentDatabase;
		private readonly ISqlDatabase _database;
		private readonly ISqlTimelineDatabaseProvider _timelineDatabaseProvider;
		private readonly ITimelineService _timelineService;
		private readonly ChangeLogSchema _schema;
		private readonly SystemEnvironment _environment;

		public LocalTimelineSynchronizationDatabase(DocumentDatabase documentDatabase, ISqlDatabase database, ISqlTimelineDatabaseProvider timelineDatabaseProvider,
			ITimelineService timelineService, string timelineKey, ChangeLogSchema schema, SystemEnvironment environment)
		{
			_documentDatabase = documentDatabase;
			_database = database;
			_timelineDatabaseProvider = timelineDatabaseProvider;
			_timelineService = timelineService;
			_schema = schema;
			_environment = environment;
			TimelineKey = timelineKey;
			// Both document types are configured up front, since every state read queries both.
			_documentDatabase.Configure(ChangeLogDto.CreateConfiguration());
			_documentDatabase.Configure(TimelineReplicaDto.CreateConfiguration());
		}

		public string TimelineKey { get; }

		/// <summary>
		/// This device's environment. It is also the home of any timeline without a replica
		/// document.
		/// </summary>
		public string EnvironmentId => _environment.EnvironmentId;

		public Task<TimelineSynchronizationState> CreateTimelineMasterAsync(string timelineKey, string name, ChangeLogSchemaType schemaType, bool isReadOnly,
			bool overwriteIfExists, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Local timelines are created by writing their changes.");
		}

		public async Task<TimelineSynchronizationState> CreateTimelineReplicaAsync(TimelineSynchronizationState remoteState, CancellationToken cancellationToken)
		{
			// Only the replica document is written. The returned state is read back afterwards, so
			// name and home come from the stored document.
			await _documentDatabase.CreateAsync(new TimelineReplicaDto
			{
				TimelineKey = remoteState.TimelineKey,
				Name = remoteState.Name,
				SchemaName = remoteState.SchemaType.Name,
				HomeEnvironmentId = remoteState.HomeEnvironment.EnvironmentId,
				HomeDeviceName = remoteState.HomeEnvironment.DeviceName
			}, cancellationToken).ConfigureAwait(false);
			return await GetTimelineStateAsync(remoteState.TimelineKey, cancellationToken).ConfigureAwait(false);
		}

		public async Task<TimelineSynchronizationState> GetTimelineStateAsync(string timelineKey, CancellationToken cancellationToken)
		{
			// SingleOrDefault throws if more than one document shares the id.
			var changeLog = (SqlChangeLog) (await _documentDatabase.GetAsync<ChangeLogDto>(DocumentQuery.All.WithIds(timelineKey), cancellationToken).ConfigureAwait(false))
				.SingleOrDefault();
			var replica = (await _documentDatabase.GetAsync<TimelineReplicaDto>(DocumentQuery.All.WithIds(timelineKey), cancellationToken).ConfigureAwait(false))
				.SingleOrDefault();
			// With neither document there is no such local timeline, and the answer is null rather
			// than an exception.
			if (changeLog == null && replica == null) return null;

			var home = replica == null ? _environment : new SystemEnvironment {EnvironmentId = replica.HomeEnvironmentId, DeviceName = replica.HomeDeviceName};
			// A replica keeps its stored name. The device's own timeline is named after the
			// schema's storage table.
			return new TimelineSynchronizationState(timelineKey, replica?.Name ?? _schema.StoragePackageTableName, home, _schema.Type,
				changeLog?.ChangeLog.LastChangeId, 0, changeLog?.ChangeLog.LastGarbageCollectedChangeId, true, TimelineUpdateProtocol.Changes);
		}

		public async Task<TimelineSynchroniationChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence afterChangeId, int maxChangeCount,
			CancellationToken cancellationToken)
		{
			var state = await GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false);
			if (state == null) return null;

			Change[] changes;
			using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
			{
				// Without a last change id there are no chunks, so the query is skipped. Otherwise
				// every chunk is read and unpacked.
				changes = state.LastChangeId == null
					? new Change[0]
					: connection.EnumerateValues(_timelineDatabaseProvider.GetChunksSql(timelineKey))
						.SelectMany(row => ChangeDto.DeserializeChunk((byte[]) row[0]))
						.Select(dto => dto.ToChange())
						.ToArray();
			}

			var start = 0;
			if (afterChangeId != null)
			{
				// Paging starts after the matching change. FindIndex gives -1 when the id is
				// absent, so 0 means unknown, and that throws instead of resending everything.
				// E.g. ids A, B, C after B: start 2, returns C.
				start = Array.FindIndex(changes, c => afterChangeId.Equals(c.ChangeId)) + 1;
				if (start == 0) throw new TimelineSynchronizationException("Local timeline '" + timelineKey + "' holds no change " + afterChangeId + ".");
			}
			// Returns at most maxChangeCount changes. An empty array means nothing newer.
			return new TimelineSynchroniationChanges(state, changes.Skip(start).Take(maxChangeCount).ToArray());
		}

		/// <summary>
		/// Appends after the expected last change only; a timeline that moved on throws DBConcurrencyException.
		/// </summary>
		public async Task<TimelineSynchronizationState> AddPublicChangesAsync(string timelineKey, ChangeLogSchemaType schemaType, string expectedEnvironmentId,
			RandomSequence expectedLastChangeId, Change[] changes, string publicChangeLogLockKey, CancellationToken cancellationToken)
		{
			var state = await GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false);
			// Only the expected home environment may append. A missing timeline throws as well.
			if (state == null || state.HomeEnvironment.EnvironmentId != expectedEnvironmentId)
			{
				throw new TimelineSynchronizationException("Local timeline '" + timelineKey + "' is not homed in environment " + expectedEnvironmentId + ".");
			}

			// The log is built with the caller's expected last change id, so the timeline service
			// checks the append against it.
			var timeline = new Timeline(timelineKey, timelineKey, state.Name, _schema, new ChangeLog(timelineKey, null, expectedLastChangeId, null, 0));
			await _timelineService.AddChangesAsync(timeline, changes, null, _environment, false, cancellationToken).ConfigureAwait(false);
			// The state is read again so the returned last change id includes the new changes.
			return await GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false);
		}

		public Task DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Local timelines are not deleted by synchronization.");
		}

		/// <summary>
		/// Local timelines take no public lock, so there is nothing to release.
		/// </summary>
		public Task UnlockPublicIfLockedAsync(string timelineKey, string lockKey, CancellationToken cancellationToken) => Task.CompletedTask;
	}
}
