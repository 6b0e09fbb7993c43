/*
 * Stores reports as ReportDto documents in a SQL document database and keeps a timestamped cache
 * of them in step. Reads go through the private query-based GetReportsAsync, which fetches
 * document timestamps first, reuses cached reports that are still current and loads only the rest.
 * Writes check the caller's timestamp against the stored report for optimistic concurrency and
 * register cache updates and ReportSaved notifications to run after the transaction commits.
 * Reports are found by a computed key built from report name and timeline publish key, and are
 * also indexed by report name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Shared.Storage.DocumentCaching;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.Sql
{
	public class SqlReportingDatabase
	{
		private readonly SqlDocumentDatabase _documentDatabase;
		/// <summary>
		/// Receives a ReportSaved with the before and after Report for each committed create,
		/// update or mark-as-deleted; hard deletes send nothing.
		/// </summary>
		private readonly IObserver<ReportSaved> _reportSavedObserver;
		/// <summary>
		/// Cache addressed by report id as a string, the same value as the document id used by
		/// GetEntry and Delete; entries also carry an Age.
		/// </summary>
		private readonly TimestampedDocumentWithAgeCache<SqlReport> _reportCache;

		public SqlReportingDatabase(SqlDocumentDatabase documentDatabase, IObserver<ReportSaved> reportSavedObserver, TimestampedDocumentWithAgeCache<SqlReport> reportCache)
		{
			_documentDatabase = documentDatabase;
			_reportSavedObserver = reportSavedObserver;
			_reportCache = reportCache;

			// ReportId becomes the document id, report name the index, and name plus publish key
			// the computed key, so those fields are left out of the body; the timestamp is
			// computed by advancing the previous one with Next, so every save yields a new
			// timestamp.
			_documentDatabase.Configure<ReportDto>(DocumentConfiguration.Create<ReportDto>()
				.SetDocumentType("Report")
				.SetId(r => r.ReportId, false)
				.DoNotSerialize(r => r.ReportId)
				.SetIndex(r => r.ReportName, false)
				.SetComputedKey(r => ReportDto.GetComputedKey(r.ReportName, r.TimelinePublishKey))
				.DoNotSerialize(r => r.ReportName)
				.DoNotSerialize(r => r.TimelinePublishKey)
				.SetComputedTimestamp(t => t.Timestamp, t => RandomSequence.Parse(t).Next().Format())
				.DoNotSerialize(t => t.Timestamp)
				.SetUpdatedUtcTime(t => t.UpdatedUtcTime, false)
				.SetUpdateDocumentMetadata((r, dm) => {
					// Rebuilds the fields kept out of the body from document metadata, splitting
					// report name and publish key back out of the computed key.
					r.ReportId = int.Parse(dm.Id);
					r.ReportName = ReportDto.GetReportNameFromComputedKey(dm.Key);
					r.TimelinePublishKey = ReportDto.GetTtimelinePublishKeyFromComputedKey(dm.Key);
					r.Timestamp = dm.Timestamp;
					r.UpdatedUtcTime = dm.UpdatedUtcTime;
					return r;
				}));
		}

		/// <summary>
		/// Returns reports indexed under the name that are not soft-deleted;
		/// GetReportsMarkedForDeletionAsync returns the complement from the same lookup.
		/// </summary>
		public async Task<SqlReport[]> GetReportsAsync(IDatabaseQueryable queryable, string reportName, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.GetReports"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				return (await GetReportsByReportNameAsync(queryable, reportName, cancellationToken).ConfigureAwait(false)).Where(r => !r.MarkedForDeletion).ToArray();
			}
		}

		public async Task<SqlReport[]> GetReportsMarkedForDeletionAsync(IDatabaseQueryable queryable, string reportName, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.GetReportsMarkedForDeletion"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				return (await GetReportsByReportNameAsync(queryable, reportName, cancellationToken).ConfigureAwait(false)).Where(r => r.MarkedForDeletion).ToArray();
			}
		}

		/// <summary>
		/// Looks up by computed key with no timestamp condition, so the current version is
		/// returned; null when none exists or the match is soft-deleted.
		/// </summary>
		public async Task<SqlReport> GetReportAsync(IDatabaseQueryable queryable, string reportName, string timelinePublishKey, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.GetReports (publishKey)"))
			{
				var query = DocumentQuery.All.WithKeys(ReportDto.GetComputedKey(reportName, timelinePublishKey));
				return (await GetReportsAsync(queryable, query, cancellationToken).ConfigureAwait(false)).FirstOrDefault(r => !r.MarkedForDeletion);
			}
		}

		/// <summary>
		/// A null timestamp means create; otherwise it is the version the caller last read, and the
		/// private GetReportAsync throws DBConcurrencyException when that is no longer the stored
		/// version. A soft-deleted report also fails with DBConcurrencyException.
		/// </summary>
		public async Task<SqlReport> UpdateReportAsync(IDatabaseTransaction transaction, RandomSequence newSubscriptionPosition, DateTime newUpdatedUtcTime, string subscriptionKey, string reportName, string timelinePublishKey, string timelineKey, RandomSequence timestamp, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.UpdateReport"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				SqlReport reportAfterSave;
				SqlReport reportBeforeSave;

				//save report
				if (timestamp == null)
				{
					//create report
					var report = new SqlReport
					{
						Report = new Report(subscriptionKey, reportName, timelineKey, timelinePublishKey, newSubscriptionPosition, newUpdatedUtcTime, null)
					};

					// No earlier version exists, so observers get ReportSaved with a null
					// before-report.
					reportBeforeSave = null;

					var dbReport = await _documentDatabase.CreateAsync(transaction, report.CreateDto(),cancellationToken).ConfigureAwait(false);
					reportAfterSave = SqlReport.CreateFromDto(dbReport);
				}
				else
				{
					//find report 
					reportBeforeSave = await GetReportAsync(transaction, reportName, timelinePublishKey, timestamp, cancellationToken).ConfigureAwait(false);
					
					//test concurrency
					if (reportBeforeSave.MarkedForDeletion)
					{
						throw new DBConcurrencyException();
					}

					//update report
					var report = new SqlReport
					{
							ReportId = reportBeforeSave.ReportId,
							Report = new Report(subscriptionKey, reportName, timelineKey, timelinePublishKey, newSubscriptionPosition, newUpdatedUtcTime, reportBeforeSave.Report.Timestamp)
					};

					// The DTO carries the timestamp just matched, and the configured computed
					// timestamp derives the stored report's new timestamp from it with Next.
					var dbReport = await _documentDatabase.UpdateAsync(transaction, report.CreateDto(), cancellationToken).ConfigureAwait(false);
					reportAfterSave = SqlReport.CreateFromDto(dbReport);
				}

				//invalidate cache after data is commited
				transaction.ExecuteAfterCommit(() => {
					// Deferring this keeps uncommitted data out of the shared cache and the
					// notifications; the cache gets the saved report rather than losing its entry.
					_reportCache.Update(reportAfterSave);

					_reportSavedObserver.OnNext(new ReportSaved(reportBeforeSave?.Report, reportAfterSave.Report));
				});

				return reportAfterSave;
			}
		}

		/// <summary>
		/// Soft-deletes the report found at the caller's timestamp and returns the new timestamp
		/// produced by that save.
		/// </summary>
		public async Task<RandomSequence> MarkReportDeletedAsync(IDatabaseTransaction transaction, DateTime updatedUtcTime, string reportName, string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.MarkReportDeleted"))
			{

				SqlReport report = await GetReportAsync(transaction, reportName, timelinePublishKey, timestamp, cancellationToken).ConfigureAwait(false);
				if (report == null)
				{
					throw new DBConcurrencyException($"Report '{reportName}' not marked as deleted for publish key '{timelinePublishKey}' and timestamp '{timestamp}'.");
				}

				var reportDto = report.CreateDto();
				reportDto.MarkedForDeletion = true;
				reportDto.UpdatedUtcTime = updatedUtcTime;
				// A fresh GUID as publish key changes the computed key, so later lookups by the
				// old report name and publish key no longer find this report.
				reportDto.TimelinePublishKey = Guid.NewGuid().ToString();

				var referenceDto = await _documentDatabase.UpdateAsync(transaction, reportDto, cancellationToken).ConfigureAwait(false);
				//invalidate cache after data is commited
				transaction.ExecuteAfterCommit(() =>
				{
					_reportCache.Update(SqlReport.CreateFromDto(referenceDto));

					// Observers get the pre-deletion report as before-report and null as
					// after-report.
					_reportSavedObserver.OnNext(new ReportSaved(report.Report, null));
				});

				return RandomSequence.Parse(referenceDto.Timestamp);
			}
		}
		
		/// <summary>
		/// Hard-deletes the document by id after the same timestamp check; only the cache entry is
		/// removed after commit, with no ReportSaved sent.
		/// </summary>
		public async Task DeleteReportAsync(IDatabaseTransaction transaction, string reportName, string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.DeleteReport"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				SqlReport report = await GetReportAsync(transaction, reportName, timelinePublishKey, timestamp, cancellationToken).ConfigureAwait(false);
				if (report == null)
				{
					throw new DBConcurrencyException($"Report '{reportName}' not deleted for publish key '{timelinePublishKey}' and timestamp '{timestamp}'.");
				}

				await _documentDatabase.DeleteAsync<ReportDto>(transaction,  DocumentQuery.All.WithIds(report.ReportId.ToString()), cancellationToken).ConfigureAwait(false);
				//invalidate cache after data is commited
				transaction.ExecuteAfterCommit(() =>
				{
					_reportCache.Delete(report.ReportId.ToString(), TimeSpan.Zero);
				});
			}

		}

		/// <summary>
		/// Maps report id to publish key for the given publish keys of one report name, leaving out
		/// soft-deleted reports and keys with no report. maxCacheAge controls cache use:
		/// TimeSpan.Zero skips the cache, null accepts any cached entry, and other values accept
		/// entries whose Age is at most that value. Keys not satisfied from the cache are fetched
		/// from the database.
		/// </summary>
		public async Task<Dictionary<int, string>> GetTimelinePublishKeysByReportIdsAsync(IDatabaseConnection connection, string reportName, string[] timelinePublishKeys, TimeSpan? maxCacheAge, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.GetTimelinePublishKeysByReportIds"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Duplicate input keys collapse here, so each key is looked up at most once.
				var timelinePublishKeyHashSet = new HashSet<string>(timelinePublishKeys);
				var reportByTimelinePublishKey =
						maxCacheAge != TimeSpan.Zero
								? _reportCache.GetAllEntries()
										.Where(t => (maxCacheAge == null || t.Age<= maxCacheAge) && t.Document.Report.ReportName == reportName && timelinePublishKeyHashSet.Contains(t.Document.Report.TimelinePublishKey))
										.ToDictionary(t => t.Document.Report.TimelinePublishKey, t => t.Document)
								: new Dictionary<string, SqlReport>();

				var timelineIdsToFetch = timelinePublishKeyHashSet
						.Where(k => !reportByTimelinePublishKey.ContainsKey(k))
						.ToArray();
				
				foreach (var timelineIdBatch in timelineIdsToFetch.Batch(100))
				{
					// Each batch queries up to 100 computed keys at once, one per missing publish
					// key.
					var query = DocumentQuery.All.WithKeys(timelineIdBatch.Select(k => ReportDto.GetComputedKey(reportName, k)).ToArray());
					var reports = await GetReportsAsync(connection, query, cancellationToken).ConfigureAwait(false);
					reports.Each(r => reportByTimelinePublishKey.Add(r.Report.TimelinePublishKey, r));
				}

				// Soft-deleted reports are dropped at this point, whether they came from the cache
				// or from the database.
				return reportByTimelinePublishKey.Values
						.Where(kv => !kv.MarkedForDeletion)
						.ToDictionary(kv => kv.ReportId, kv => kv.Report.TimelinePublishKey);
			}
		}

		/// <summary>
		/// Returns the report matching name, publish key and timestamp, or throws
		/// DBConcurrencyException. The cache is tried first by publish key alone; if that entry
		/// differs in name or timestamp, the database is queried by computed key restricted to the
		/// given timestamp, so a stale caller timestamp finds no row and throws.
		/// </summary>
		private async Task<SqlReport> GetReportAsync(IDatabaseTransaction transaction, string reportName, string timelinePublishKey, RandomSequence timestamp, CancellationToken cancellationToken)
		{
			using (Profiler.Task("SqlReportingDatabase.GetReport"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				//get from cache
				var matchByPublishKey = _reportCache.GetAll().FirstOrDefault(r => r.Report.TimelinePublishKey == timelinePublishKey);

				//or from db
				if (matchByPublishKey == null || !Equals(matchByPublishKey.Report.ReportName, reportName) || !Equals(matchByPublishKey.Report.TimelinePublishKey, timelinePublishKey) || !Equals(matchByPublishKey.Report.Timestamp, timestamp))
				{
					//get from db newest reference for given update key and timestamp
					var query = DocumentQuery.All.WithKeys(ReportDto.GetComputedKey(reportName, timelinePublishKey)).WithTimestamp(timestamp.Format());
					// SingleOrDefault expects at most one report for a computed key and timestamp.
					matchByPublishKey = (await GetReportsAsync(transaction, query, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
					if (matchByPublishKey == null)
					{
						throw new DBConcurrencyException();
					}
				}

				return matchByPublishKey;
			}
		}

		/// <summary>
		/// Loads every report indexed under the name, soft-deleted ones included; callers do the
		/// filtering.
		/// </summary>
		private Task<SqlReport[]> GetReportsByReportNameAsync(IDatabaseQueryable queryable, string reportName, CancellationToken cancellationToken)
		{
			return GetReportsAsync(queryable, DocumentQuery.All.WithIndex(reportName), cancellationToken);
		}

		/// <summary>
		/// Cache-aware read: fetches only id and timestamp for the matching documents, keeps each
		/// cached report whose timestamp is still current, and loads every other id from the
		/// database in batches of 100 ids.
		/// </summary>
		private async Task<SqlReport[]> GetReportsAsync(IDatabaseQueryable queryable, DocumentQuery query, CancellationToken cancellationToken)
		{
			DocumentTimestamp[] timestamps;
			using (Profiler.Task("SqlReportingDatabase.GetReports (query)"))
			{
				
				//get all timestamps first
				timestamps = await _documentDatabase.GetTimestampsAsync<ReportDto>(queryable, query, cancellationToken).ConfigureAwait(false);

				// A cached report is kept when its timestamp equals the stored one or its Sequence
				// is higher. Example: stored sequence 5 with cached 5 or 7 keeps the cached copy;
				// cached 4, or no cache entry, sends the id to the database.
				var result =
						timestamps
								.Select(m => new { MetadataTimestamp = RandomSequence.Parse(m.Timestamp), CachedReportEntry = _reportCache.GetEntry(m.Id) })
								.Where(x => Equals(x.MetadataTimestamp, x.CachedReportEntry?.Document.Report.Timestamp) || x.MetadataTimestamp.Sequence < x.CachedReportEntry?.Document.Report.Timestamp.Sequence)
								.ToDictionary(x => x.CachedReportEntry.Document.ReportId.ToString(), x => x.CachedReportEntry.Document);

				//get values from db
				var dirtyIds = timestamps.Where(m => !result.ContainsKey(m.Id)).Select(m => m.Id).ToArray();

				// The dictionary is keyed by report id as a string, matching the document ids
				// compared against it here.
				using (Profiler.Task("GetReports"))
				{
					foreach (var dirtyIdsBatch in dirtyIds.Batch(100))
					{
						query = DocumentQuery.All.WithIds(dirtyIdsBatch);
						(await _documentDatabase.GetAsync<ReportDto>(queryable, query, cancellationToken))
								.Select(SqlReport.CreateFromDto).ToArray()
								.Each(r =>
								{
									result.Add(r.ReportId.ToString(), r);
									// Only reads through an IDatabaseConnection refresh the cache;
									// reads through any other queryable leave it unchanged.
									if (queryable is IDatabaseConnection) _reportCache.Update(r);
								});
					}
				}

				return result.Values.ToArray();
			}
		}
	}
}
