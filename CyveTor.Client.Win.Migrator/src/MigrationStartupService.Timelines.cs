/*
 * Converts each timeline read from the source store into a change log, an entity-key index entry
 * and a view timeline in the target database. LoadTimelinesAsync reads the device id and the
 * source timelines, then creates everything inside one transaction that it commits only after the
 * loop ends. ExportChangeLogAsync fills a shared queue of changes in three stages: schema changes,
 * folder changes, then activities read in batches. Each batch is flushed on a background task
 * while the next batch is read. The deviceId field and activityIdMap carry state from one timeline
 * to the next, so deviceId must be set before any export runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Core.Tracing;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// This device, as the changes of the migration record it (set when the timelines are loaded).
	/// </summary>
	private string deviceId;

	/// <summary>
	/// Migrates every source timeline, the application timeline first, into a change log of its
	/// own in the target and a view timeline for it, all in one transaction; fills the timeline
	/// maps of migrationInfo that the timesheets and server timelines read.
	/// </summary>
	private async Task LoadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (Logger.CreateIndentLog(nameof(LoadTimelinesAsync), null))
		{
			Console.WriteLine("Converting Timelines to new format.");

			// Must be assigned before the loop, because ExportChangeLogAsync passes this field to
			// GetFolderChanges and BuildChanges.
			deviceId = (await deviceInfoReader.GetDeviceInfoAsync(cancellationToken).ConfigureAwait(false)).DeviceId;
			// The array is materialised so that its Length can serve as the count that scales each
			// timeline's progress.
			SourceTimeline[] sourceTimelines = SortTimelines(sourceReader.GetTimelines(cancellationToken)).ToArray();
			// Old activity ids to new ones, filled by the application timeline for the later ones.
			Dictionary<int, int> activityIdMap = new Dictionary<int, int>();

			// Commit is reached only after every timeline has been handled, so an exception or
			// cancellation inside the loop leaves nothing committed.
			using (IDatabaseTransaction transaction = await sqlDatabase.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
			{
				await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, deviceId, cancellationToken).ConfigureAwait(false);

				int index = 0;
				foreach (SourceTimeline sourceTimeline in sourceTimelines)
				{
					// Counted from 1: index 0 would get no change log.
					index++;
					// Matching ignores case. A TypeName that matches no schema's
					// StoragePackageTableName falls back to the Application schema.
					ChangeLogSchema schema = ChangeLogSchemas.All.FirstOrDefault(x => x.StoragePackageTableName.EqualInvariantIgnoreCase(sourceTimeline.TypeName)) ?? ChangeLogSchemas.Application;
					// The index has already been incremented, so a skipped timeline still uses up
					// its share of the progress range.
					if ((schema == ChangeLogSchemas.Document || schema == ChangeLogSchemas.ComputerUsage) && !ShouldMigrateUsageLogs(migrationInfo))
						continue;

					// An empty or null key is replaced by a new GUID in "N" format, which is 32
					// hex digits without hyphens.
					string timelineKey = string.IsNullOrEmpty(sourceTimeline.TimelineKey) ? Guid.NewGuid().ToString("N") : sourceTimeline.TimelineKey;
					SqlChangeLog sqlChangeLog = await targetCoreDatabase.CreateChangeLogAsync(transaction, timelineKey, cancellationToken).ConfigureAwait(false);
					Timeline timeline = new Timeline(timelineKey, null, sourceTimeline.DisplayName, schema, sqlChangeLog.ChangeLog);

					Tuple<ChangeLog, EntityKeyItem[]> exported = await ExportChangeLogAsync(timeline, transaction, cancellationToken, index, sourceTimelines.Length, sourceTimeline, activityIdMap).ConfigureAwait(false);
					// Null entries are dropped before the keys are added to the index.
					await changeLogEntityKeyIndex.AddAsync(transaction, timelineKey, exported.Item2.Where(x => x != null).ToArray(), cancellationToken).ConfigureAwait(false);

					ViewTimeline viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, timelineKey, migrationInfo, cancellationToken).ConfigureAwait(false);
					// When no view timeline is created, the timeline gets no entry in either map,
					// so later steps see no target for it.
					if (viewTimeline != null)
					{
						// Keyed by source TimelineId, so a repeated id overwrites the earlier
						// entry.
						migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.TimelineId] = viewTimeline;
						migrationInfo.MigratedTimelineNames[sourceTimeline.TimelineId] = viewTimeline.TimelineId;
					}
				}

				transaction.Commit();
			}
		}
	}

	/// <summary>
	/// Collects a timeline's changes into writeContext.PendingChanges and writes them in chunks. It
	/// then stores the first and last change ids and the max entity id on the change log, and
	/// returns that change log with the gathered entity keys.
	/// </summary>
	public async Task<Tuple<ChangeLog, EntityKeyItem[]>> ExportChangeLogAsync(Timeline timeline, IDatabaseTransaction transaction, CancellationToken cancellationToken, int index, int count, SourceTimeline sourceTimeline, Dictionary<int, int> activityIdMap)
	{
		TimelineContext context = new TimelineContext();
		context.Timeline = timeline;
		context.Owner = this;
		context.Transaction = transaction;
		context.Cancellation = cancellationToken;
		using (CommandFactory.Create(StringTable.das(5557), null))
		{
			ChangeLogWriteContext writeContext = new ChangeLogWriteContext();
			writeContext.Context = context;
			Trace.Verbose(StringTable.das(5470) + " " + timeline.Schema.Type.Name);
			if (index == 0)
			{
				return null;
			}
			// Progress for this timeline runs over its activities (at least one, so an empty timeline
			// does not divide by zero), weighted by its share of the whole run, scaled by index over
			// count, so count must not be zero.
			int activityTotal = Math.Max(1, sourceReader.CountActivities(sourceTimeline.TimelineId, cancellationToken));
			writeContext.ProgressCallback = progressReport.GetReporter(activityTotal, ResourceTables.GetDouble(3) * index / count);
			SqlChangeLog sqlChangeLog = await targetCoreDatabase.GetChangeLogAsync(transaction, timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
			writeContext.SqlChangeLog = sqlChangeLog;
			Dictionary<int, int> folderIdMap = new Dictionary<int, int>();
			Dictionary<int, int> groupIdMap = new Dictionary<int, int>();
			Dictionary<int, int> groupListIdMap = new Dictionary<int, int>();
			Dictionary<int, string> tagImport = new Dictionary<int, string>();
			// A concurrent queue, because the next batch is enqueued while the previous batch's
			// flush task may still be running.
			writeContext.PendingChanges = new ConcurrentQueue<Change>();
			Dictionary<string, int> groupKeyIds = new Dictionary<string, int>(StringComparer.Ordinal);
			Dictionary<string, int> groupListKeyIds = new Dictionary<string, int>();
			// New chunks continue numbering from the stored change log's last chunk.
			writeContext.LastChunkNumber = sqlChangeLog.LastChunkNumber;
			writeContext.ActivityCount = 0;
			writeContext.EntityKeys = new List<EntityKeyItem>();
			Action<Change> changeCallback = writeContext.EnqueueChange;
			// The same id maps are passed again to GetFolderChanges and BuildChanges, so the later
			// stages share them.
			Change[] changes = GetChangesBySchema(sourceTimeline.TypeName, timeline.Schema, folderIdMap, groupIdMap, tagImport, groupKeyIds, cancellationToken);

			Change firstChange = changes.FirstOrDefault();
			RandomSequence firstSequence = firstChange == null ? null : firstChange.ChangeId;
			Change lastChange = changes.LastOrDefault();
			RandomSequence lastSequence = lastChange == null ? null : lastChange.ChangeId;
			// With no schema changes the max starts at 0.
			int maxOrder = changes.Any()
				? changes.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeKey))
				: 0;
			EnumerableHelper.Each(changes, changeCallback);

			// Folder changes receive the current last id and max, so they continue after the
			// schema changes.
			Change[] moreChanges = GetFolderChanges(deviceId, sourceTimeline.TimelineId, folderIdMap, lastSequence, maxOrder, cancellationToken);
			// Folder changes supply the first id only when there were no schema changes.
			if (firstSequence == null)
			{
				Change firstMoreChange = moreChanges.FirstOrDefault();
				firstSequence = firstMoreChange == null ? null : firstMoreChange.ChangeId;
			}
			Change lastMoreChange = moreChanges.LastOrDefault();
			RandomSequence lastMoreSequence = lastMoreChange == null ? null : lastMoreChange.ChangeId;
			// An empty folder stage keeps the last id from the schema stage.
			lastSequence = lastMoreSequence ?? lastSequence;
			// The max is replaced by the folder stage's max, not compared with the earlier value.
			maxOrder = moreChanges.Any()
				? moreChanges.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeOrder))
				: maxOrder;
			EnumerableHelper.Each(moreChanges, changeCallback);

			// This scope is open while the next batch is awaited. It is closed when a batch
			// arrives and reopened after that batch's flush starts.
			IDisposable readScope = CommandFactory.Create(StringTable.das(5461), null);
			Task writeTask = null;
			try
			{
				foreach (SourceActivity[] activities in EnumerableHelper.Batch(sourceReader.GetActivities(sourceTimeline.TimelineId, cancellationToken), ResourceTables.GetInt(17)))
				{
					// Set to null so the finally block does not dispose it a second time if an
					// exception occurs before it is reopened.
					readScope.Dispose();
					readScope = null;
					using (CommandFactory.Create(StringTable.das(5447), null))
					{
						// Receives the running last id and max, so each batch continues from the
						// previous one.
						Change[] activityChanges = BuildChanges(deviceId, timeline.Schema, activities, folderIdMap, groupIdMap, groupListIdMap, tagImport, groupKeyIds, groupListKeyIds, activityIdMap, lastSequence, maxOrder, cancellationToken);
						// A batch whose activities were all skipped yields no changes and leaves
						// the bounds as they are.
						if (activityChanges.Any())
						{
							firstSequence = firstSequence ?? activityChanges.First().ChangeId;
							lastSequence = activityChanges.Last().ChangeId;
							maxOrder = activityChanges.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeGroup));
						}
						EnumerableHelper.Each(activityChanges, changeCallback);
					}
					using (CommandFactory.Create(StringTable.das(5489), null))
					{
						// The previous batch's flush is awaited only after this batch has been
						// built, so reading overlaps writing but at most one flush runs at a time.
						if (writeTask != null)
						{
							await writeTask.ConfigureAwait(false);
						}
					}
					Func<Task> flush = writeContext.Flush;
					// The flush delegate is created on first use and stored on writeContext for
					// reuse.
					if (flush == null)
					{
						flush = writeContext.Flush = writeContext.WriteChangesAsync;
					}
					writeTask = Task.Run(flush, cancellationToken);
					readScope = CommandFactory.Create(StringTable.das(5461), null);
				}
			}
			finally
			{
				// Closes the scope left open after the last batch, or after an empty activity
				// sequence.
				if (readScope != null)
				{
					readScope.Dispose();
				}
			}

			using (CommandFactory.Create(StringTable.das(5489), null))
			{
				// The last background flush must finish before the final write drains whatever is
				// left in the queue.
				if (writeTask != null)
				{
					await writeTask.ConfigureAwait(false);
				}
			}

			using (CommandFactory.Create(StringTable.das(5562), null))
			{
				Tuple<int, int> writeResult = await WriteChangeLogChunksAsync(transaction, writeContext.SqlChangeLog.ChangeLog.Key, writeContext.LastChunkNumber, writeContext.PendingChanges, ChangeChunkSize, true, cancellationToken).ConfigureAwait(false);
				// The last chunk number is replaced with the one reported by the final write.
				writeContext.LastChunkNumber = writeResult.Item1;
			}
			// Reports the full total so that progress reaches the end of this timeline's range.
			writeContext.ProgressCallback(activityTotal);

			// With no change id from any stage, the change log's bounds are left unchanged.
			if (firstSequence != null)
			{
				// Keeps the stored timestamp. The returned record replaces
				// writeContext.SqlChangeLog, so the change log returned below is the updated one.
				SqlChangeLog updatedChangeLog = new SqlChangeLog(writeContext.SqlChangeLog.ChangeLog.WithChangeIds(firstSequence, lastSequence, null).WithMaxEntityId(maxOrder), writeContext.LastChunkNumber, writeContext.SqlChangeLog.Timestamp);
				writeContext.SqlChangeLog = await targetCoreDatabase.UpdateChangeLogAsync(transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
			}

			// The last chunk number is recorded only when something was written.
			if (writeContext.LastChunkNumber > 0)
			{
				// The sequence name is the change log key placed between two fixed strings.
				await targetCoreDatabase.SetSequenceAsync(transaction, string.Concat(StringTable.das(5472), writeContext.SqlChangeLog.ChangeLog.Key, StringTable.das(5398)), writeContext.LastChunkNumber, cancellationToken).ConfigureAwait(false);
			}

			// Entity keys may contain nulls; the caller drops them before indexing.
			return Tuple.Create<ChangeLog, EntityKeyItem[]>(writeContext.SqlChangeLog.ChangeLog, writeContext.EntityKeys.ToArray());
		}
	}
}
