using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// Timelines with the report they were read with, by timeline publish key. Filled once in
	/// full, then entry by entry.
	/// </summary>
	public class SqlEntityReportCache
	{
		private readonly ConcurrentDictionary<string, Tuple<ReportTimeline, SqlReport>> _entries = new ConcurrentDictionary<string, Tuple<ReportTimeline, SqlReport>>();
		private readonly SemaphoreSlim _populateLock = new SemaphoreSlim(1, 1);
		private volatile bool _populated;

		public async Task EnsurePopulatedAsync(Func<CancellationToken, Task<Tuple<ReportTimeline, SqlReport>[]>> loadAsync, CancellationToken cancellationToken)
		{
			if (_populated)
				return;

			await _populateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
			try
			{
				if (_populated)
					return;

				foreach (var entry in await loadAsync(cancellationToken).ConfigureAwait(false))
					_entries.TryAdd(entry.Item2.Report.TimelinePublishKey, entry);
				_populated = true;
			}
			finally
			{
				_populateLock.Release();
			}
		}

		/// <summary>
		/// Returns null when the publish key is not cached.
		/// </summary>
		public Tuple<ReportTimeline, SqlReport> Get(string timelinePublishKey)
		{
			return _entries.TryGetValue(timelinePublishKey, out var entry) ? entry : null;
		}

		public void Set(SqlReport report, ReportTimeline timeline)
		{
			_entries[report.Report.TimelinePublishKey] = Tuple.Create(timeline, report);
		}

		public void Remove(string timelinePublishKey)
		{
			_entries.TryRemove(timelinePublishKey, out _);
		}
	}
}
