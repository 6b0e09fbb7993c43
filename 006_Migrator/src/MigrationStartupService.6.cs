using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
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
	/// Builds one timeline's change log in three passes (groups, views, then activities in batches)
	/// and returns it with its entity keys, or null when index is 0.
	/// </summary>
	public async Task<Tuple<ChangeLog, EntityKeyItem[]>> ExportChangeLogAsync(Timeline timeline, IDatabaseTransaction transaction, CancellationToken cancellationToken, int index, int count, SourceTimeline sourceTimeline, Dictionary<int, int> activityIdMap)
	{
		TimelineContext context = new TimelineContext();
		context.Timeline = timeline;
		context.Owner = this;
		context.Transaction = transaction;
		context.Cancellation = cancellationToken;
		using (CommandFactory.dul(StringTable.das(5557), null))
		{
			ChangeLogWriteContext writeContext = new ChangeLogWriteContext();
			writeContext.Context = context;
			vw.ekt(StringTable.das(5470), ox.dwv(ow.dwt(vl.ejx(timeline))));
			// A timeline at index 0 gets no change log; callers must handle the null result.
			if (index == 0)
			{
				return null;
			}
			// Progress for this timeline starts at its share of the whole run, scaled by index
			// over count, so count must not be zero.
			writeContext.ProgressCallback = ns.dup(progressReport, index, ResourceTables.GetDouble(3) * index / count);
			SqlChangeLog sqlChangeLog = await vy.ekx(targetCoreDatabase, transaction, vx.ekv(timeline), cancellationToken).ConfigureAwait(false);
			writeContext.SqlChangeLog = sqlChangeLog;
			Dictionary<int, int> groupIdMap = new Dictionary<int, int>();
			Dictionary<int, int> timelineIdMap = new Dictionary<int, int>();
			Dictionary<int, int> viewIdMap = new Dictionary<int, int>();
			Dictionary<int, string> nameMap = new Dictionary<int, string>();
			writeContext.PendingChanges = we.elj();
			Dictionary<string, int> keyMap = new Dictionary<string, int>(wf.ell());
			Dictionary<string, int> reverseKeyMap = new Dictionary<string, int>();
			writeContext.ChangeCount = 0;
			writeContext.ProcessedBytes = 0;
			writeContext.EntityKeys = wi.elr();
			Action<Change> changeCallback = writeContext.EnqueueChange;
			Change[] changes = wj.elt(this, sy.eex(sourceTimeline), vl.ejx(timeline), groupIdMap, timelineIdMap, nameMap, keyMap, cancellationToken);

			// Sequence bounds are tracked across all three passes so the stored log covers the
			// first and the last change written.
			Change firstChange = changes.FirstOrDefault();
			RandomSequence firstSequence = firstChange == null ? null : wk.elv(firstChange);
			Change lastChange = changes.LastOrDefault();
			RandomSequence lastSequence = lastChange == null ? null : wk.elv(lastChange);
			// With no changes the order starts at 0, and the next pass continues from it.
			int maxOrder = changes.Any()
				? changes.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeKey))
				: 0;
			EnumerableHelper.Each(changes, changeCallback);

			Change[] moreChanges = wl.elx(this, sy.eex(sourceTimeline), sw.eet(sourceTimeline), groupIdMap, lastSequence, maxOrder, cancellationToken);
			// The first sequence is only taken from this pass when the earlier pass produced
			// nothing.
			if (firstSequence == null)
			{
				Change firstMoreChange = moreChanges.FirstOrDefault();
				firstSequence = firstMoreChange == null ? null : wk.elv(firstMoreChange);
			}
			Change lastMoreChange = moreChanges.LastOrDefault();
			RandomSequence lastMoreSequence = lastMoreChange == null ? null : wk.elv(lastMoreChange);
			// A pass with no changes keeps the previous last sequence instead of clearing it.
			lastSequence = lastMoreSequence ?? lastSequence;
			maxOrder = moreChanges.Any()
				? moreChanges.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeOrder))
				: maxOrder;
			EnumerableHelper.Each(moreChanges, changeCallback);

			IDisposable readScope = CommandFactory.dul(StringTable.das(5461), null);
			Task writeTask = null;
			try
			{
				// Reading a batch overlaps with writing the previous one; the read scope is closed
				// while a batch is converted and reopened after the write starts.
				foreach (SourceActivity[] activities in EnumerableHelper.Batch(wm.elz(sourceReader, sw.eet(sourceTimeline), cancellationToken), ResourceTables.GetInt(17)))
				{
					readScope.Dispose();
					readScope = null;
					using (CommandFactory.dul(StringTable.das(5447), null))
					{
						Change[] activityChanges = wp.emf(this, sy.eex(sourceTimeline), vl.ejx(timeline), activities, groupIdMap, timelineIdMap, viewIdMap, nameMap, keyMap, reverseKeyMap, activityIdMap, lastSequence, maxOrder, cancellationToken);
						// First and Last throw if a batch yields no changes, so each batch must
						// produce at least one.
						firstSequence = firstSequence ?? ChangeTimeConverter.ech(activityChanges.First());
						lastSequence = ChangeTimeConverter.ech(activityChanges.Last());
						maxOrder = activityChanges.Max(new Func<Change, int>(ActivityFilterCache.Instance.SelectChangeGroup));
						EnumerableHelper.Each(activityChanges, changeCallback);
					}
					using (CommandFactory.dul(StringTable.das(5489), null))
					{
						// Only one write runs at a time: the previous batch's write is awaited
						// before the next starts.
						if (writeTask != null)
						{
							await writeTask.ConfigureAwait(false);
						}
					}
					Func<Task> flush = writeContext.Flush;
					// The flush delegate is created once and reused for every batch.
					if (flush == null)
					{
						flush = writeContext.Flush = writeContext.WriteChangesAsync;
					}
					writeTask = wq.emh(flush, cancellationToken);
					readScope = CommandFactory.dul(StringTable.das(5461), null);
				}
			}
			finally
			{
				if (readScope != null)
				{
					readScope.Dispose();
				}
			}

			// The last background write must finish before the remaining changes are written
			// directly.
			using (CommandFactory.dul(StringTable.das(5489), null))
			{
				if (writeTask != null)
				{
					await writeTask.ConfigureAwait(false);
				}
			}

			using (CommandFactory.dul(StringTable.das(5562), null))
			{
				Tuple<int, int> writeResult = await vq.ekh(this, transaction, writeContext.PendingChanges, writeContext.ChangeCount, vo.ekd(writeContext.SqlChangeLog), uu.eip(vp.ekf(writeContext.SqlChangeLog)), true, cancellationToken).ConfigureAwait(false);
				// The change count is replaced with the count reported by the final write.
				writeContext.ChangeCount = vs.ekl(writeResult);
			}
			lt.dqr(writeContext.ProgressCallback, index);

			// Bounds are stored only when at least one change had a sequence.
			if (firstSequence != null)
			{
				SqlChangeLog updatedChangeLog = wt.emn(ws.eml(wr.emj(vp.ekf(writeContext.SqlChangeLog), firstSequence, lastSequence, null), maxOrder), vo.ekd(writeContext.SqlChangeLog));
				writeContext.SqlChangeLog = await wu.emp(targetCoreDatabase, transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
			}

			// The count is recorded only when something was written.
			if (writeContext.ChangeCount > 0)
			{
				await vg.ejn(targetCoreDatabase, transaction, PasswordProtector.drd(StringTable.das(5472), uu.eip(vp.ekf(writeContext.SqlChangeLog)), StringTable.das(5398)), writeContext.ChangeCount, cancellationToken).ConfigureAwait(false);
			}

			return Tuple.Create<ChangeLog, EntityKeyItem[]>(vp.ekf(writeContext.SqlChangeLog), wv.emr(writeContext.EntityKeys));
		}
	}
}
