using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Reporting.ActivityReport;

namespace Shared.Storage.Reporting
{
	/// <summary>
	/// Waits for a report to catch up with its timeline. Observes the report saves to wake the
	/// waiters; the report is read from the activity report database, the one report kind that is
	/// waited for.
	/// </summary>
	public class ReportService : IObserver<ReportSaved>
	{
		private readonly Func<IActivityReportDatabase> _getActivityReportDatabase;
		private TaskCompletionSource<bool> _reportSaved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		public ReportService(Func<IActivityReportDatabase> getActivityReportDatabase)
		{
			_getActivityReportDatabase = getActivityReportDatabase;
		}

		/// <summary>
		/// The report once it has read the timeline up to subscriptionPosition (any report when
		/// that is null); null when it has not within the timeout.
		/// </summary>
		public Task<Report> WaitForReportAsync(string reportName, string timelinePublishKey, RandomSequence subscriptionPosition, TimeSpan timeout, CancellationToken cancellationToken)
		{
			return WaitForReportAsync(reportName, timelinePublishKey,
				r => subscriptionPosition == null || (r.SubscriptionPosition != null && r.SubscriptionPosition.Sequence >= subscriptionPosition.Sequence),
				timeout, cancellationToken);
		}

		/// <summary>
		/// The report once its subscription position has reached the sequence (a report with no
		/// position is at 0); null when it has not within the timeout.
		/// </summary>
		public Task<Report> WaitForReportAsync(string reportName, string timelinePublishKey, int sequence, TimeSpan timeout, CancellationToken cancellationToken)
		{
			return WaitForReportAsync(reportName, timelinePublishKey, r => (r.SubscriptionPosition?.Sequence ?? 0) >= sequence, timeout, cancellationToken);
		}

		private async Task<Report> WaitForReportAsync(string reportName, string timelinePublishKey, Func<Report, bool> isReached, TimeSpan timeout, CancellationToken cancellationToken)
		{
			var timeoutTask = Task.Delay(timeout, cancellationToken);
			while (true)
			{
				var reportSaved = _reportSaved.Task;
				var report = await _getActivityReportDatabase().GetReportAsync(timelinePublishKey, cancellationToken).ConfigureAwait(false);
				if (report != null && isReached(report))
					return report;

				if (await Task.WhenAny(reportSaved, timeoutTask).ConfigureAwait(false) == timeoutTask)
				{
					cancellationToken.ThrowIfCancellationRequested();
					return null;
				}
			}
		}

		public void OnNext(ReportSaved value)
		{
			Interlocked.Exchange(ref _reportSaved, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult(true);
		}

		public void OnError(Exception error)
		{
		}

		public void OnCompleted()
		{
		}
	}
}
