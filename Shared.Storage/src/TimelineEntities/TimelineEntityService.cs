/*
 * Writes changes to a timeline only while its activity report is current, and reads the current
 * state of entities back through that report. UpdateAsync waits for the report to reach the
 * timeline's last change and lets the caller build changes from lazily issued ids. It then checks
 * that the stored report has not moved before it writes. The GetExistingChangesAsync overloads map
 * entity ids or keys to change ids through the report database, then load those changes from the
 * timeline service with deletions removed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Locations;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Tagging;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Shared.Storage.TimelineEntities
{
	public class TimelineEntityService
	{
		private readonly ReportService _reportService;
		private readonly IActivityReportDatabase _activityReportDatabase;
		private readonly ITimelineService _timelineService;
		private readonly IDeviceInfoReader _deviceInfoReader;

		public TimelineEntityService(
			ReportService reportService,
			IActivityReportDatabase activityReportDatabase,
			ITimelineService timelineService,
			IDeviceInfoReader deviceInfoReader)
		{
			_reportService = reportService;
			_activityReportDatabase = activityReportDatabase;
			_timelineService = timelineService;
			_deviceInfoReader = deviceInfoReader;
		}

		public Task<Tuple<Timeline, Change[]>> UpdateAsync(
			Timeline timeline,
			Func<Func<RandomSequence>, CancellationToken, Task<Change[]>> getChangesToAddAsync,
			CancellationToken cancellationToken)
		{
			// Adapts callers that only need change ids; the entity id generator is ignored.
			return UpdateAsync(
				timeline,
				(getNextChangeId, getNextEntityId, ct) => getChangesToAddAsync(getNextChangeId, ct),
				cancellationToken);
		}

		public async Task<Tuple<Timeline, Change[]>> UpdateAsync(
			Timeline timeline,
			Func<Func<RandomSequence>, Func<int>, CancellationToken, Task<Change[]>> getChangesToAddAsync,
			CancellationToken cancellationToken)
		{
			// Waits up to five seconds for the report to reach the timeline's last change id.
			Report activityReport = await _reportService.WaitForReportAsync(
					ReportNames.Get<ActivityReportGenerator>(),
					timeline.PublishKey,
					timeline.GetLastChangeId(),
					TimeSpan.FromSeconds(5),
					cancellationToken)
				.ConfigureAwait(false);

			// A null report fails here unless the timeline has no changes yet.
			if (!Equals(activityReport?.SubscriptionPosition, timeline.GetLastChangeId()))
			{
				throw new InvalidOperationException(
					$"Report for timeline '{timeline.TimelineKey}' is not up-to-date. " +
							$"Timeline last change is '{timeline.GetLastChangeId()}', " +
							$"report subscription position is '{activityReport?.SubscriptionPosition}'.");
			}

			// Ids are handed out lazily from the timeline's current last values. For example, with
			// last entity id 10, two calls return 11 and 12. Nothing is reserved until the changes
			// are written. A timeline with no changes starts at the first position.
			var changeId = timeline.GetLastChangeId();
			RandomSequence GetNextChangeId() => changeId = changeId?.Next() ?? RandomSequence.Create();

			var entityId = timeline.EntityId;
			int GetNextEntityId() => ++entityId;

			Change[] changesToAdd = await getChangesToAddAsync(GetNextChangeId, GetNextEntityId, cancellationToken)
				.ConfigureAwait(false);

			// When there are no changes, nothing is checked or written and the timeline is
			// returned as given.
			if (changesToAdd.Any())
			{
				// If the stored report's subscription position moved while the callback ran, the
				// changes may rest on stale state, so this throws before anything is written.
				await AssertReportNotUpdatedAsync(
						timeline.PublishKey,
						activityReport,
						cancellationToken)
					.ConfigureAwait(false);

				timeline = await AddChangesAsync(timeline, changesToAdd, cancellationToken).ConfigureAwait(false);
			}

			// The returned timeline comes from AddChangesAsync whenever changes were written, so
			// callers should use it instead of their argument.
			return Tuple.Create(timeline, changesToAdd);
		}

		public Task<Report> WaitForActivityReportAsync(
			Timeline timeline,
			CancellationToken cancellationToken)
		{
			return WaitForActivityReportAsync(timeline, TimeSpan.FromSeconds(5), cancellationToken);
		}

		public async Task<Report> WaitForActivityReportAsync(
			Timeline timeline,
			TimeSpan timeout,
			CancellationToken cancellationToken)
		{
			// This overload waits on the sequence number, using 0 for a timeline without changes,
			// and only requires that some report arrives within the timeout.
			Report activityReport = await _reportService.WaitForReportAsync(
					ReportNames.Get<ActivityReportGenerator>(),
					timeline.PublishKey,
					timeline.GetLastChangeId()?.Sequence ?? 0,
					timeout,
					cancellationToken)
				.ConfigureAwait(false);

			if (activityReport == null)
			{
				throw new InvalidOperationException(
					$"Report for timeline '{timeline.TimelineKey}' is not up-to-date. " +
							$"Timeline last change is '{timeline.GetLastChangeId()}'.");
			}

			return activityReport;
		}

		public async Task AssertReportNotUpdatedAsync(
			string timelinePublishKey,
			Report report,
			CancellationToken cancellationToken)
		{
			Report reportAfterProcessing = await _activityReportDatabase.GetReportAsync(timelinePublishKey, cancellationToken)
				.ConfigureAwait(false);

			// Two missing reports count as unchanged, because Equals(null, null) is true.
			if (!Equals(report?.SubscriptionPosition, reportAfterProcessing?.SubscriptionPosition))
			{
				throw new InvalidOperationException(
					"Report has changed during processing. " +
							$"Old timestamp is '{report?.Timestamp}', new timestamp is '{reportAfterProcessing?.Timestamp}'.");
			}
		}

		/// <summary>
		/// Returns the id of another live entity that already holds the key this change sets, or
		/// null when there is no clash.
		/// </summary>
		public async Task<int?> GetDuplicateKeyEntityIdAsync(Timeline timeline, Change change, CancellationToken cancellationToken)
		{
			if (change.ChangeType == ChangeType.Delete)
			{
				return null;
			}

			string keyFieldName = timeline.Schema.Entities[change.EntityType].KeyPropertyName;
			if (keyFieldName == null)
			{
				return null;
			}

			// Updates are checked only when their old values include the key field.
			if (change.ChangeType == ChangeType.Update && !change.OldValues.ContainsKey(keyFieldName))
			{
				return null;
			}

			string entityKey = change.NewValues.GetValue<string>(keyFieldName);
			// Types other than folders, groups and group lists throw here if their schema defines
			// a key. SingleOrDefault throws if more than one live entity has the key.
			int? duplicateKeyEntityId = (await GetExistingChangesAsync(timeline, change.EntityType, new[] { entityKey }, cancellationToken))
				.SingleOrDefault()
				?.EntityId;

			// For example, a create with key "A" while entity 7 holds "A" returns 7; the same
			// change made to entity 7 itself returns null.
			return duplicateKeyEntityId != change.EntityId ? duplicateKeyEntityId : null;
		}

		public async Task<Change[]> GetExistingChangesAsync(
			Timeline timeline,
			string entityType,
			int[] entityIds,
			CancellationToken cancellationToken)
		{
			// Empty input returns an empty array without querying.
			if (!entityIds.Any())
			{
				return new Change[0];
			}

			RandomSequence[] entityChangeIds;
			if (entityType == EntityTypes.Folder)
			{
				// Each branch turns entity ids into the current change ids that the report records
				// for them.
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetFoldersAsync(timeline.PublishKey, entityIds, cancellationToken)
					.ConfigureAwait(false))
					.Select(f => f.CurrentChangeId)
					.ToArray();
			}
			else if (entityType == EntityTypes.Group)
			{
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetGroupsAsync(timeline.PublishKey, entityIds, cancellationToken)
					.ConfigureAwait(false))
					.Select(f => f.CurrentChangeId)
					.ToArray();
			}
			else if (entityType == EntityTypes.GroupList)
			{
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetGroupListsAsync(timeline.PublishKey, entityIds, cancellationToken)
					.ConfigureAwait(false))
					.Select(gl => gl.CurrentChangeId)
					.ToArray();
			}
			else if (entityType == EntityTypes.Activity)
			{
				entityChangeIds = (await _activityReportDatabase
					.GetActivitiesAsync(timeline.PublishKey, entityIds, cancellationToken)
					.ConfigureAwait(false))
					.Select(a => a.CurrentChangeId)
					.ToArray();
			}
			else
			{
				// Only folders, groups, group lists and activities can be looked up by id.
				throw new ArgumentOutOfRangeException(nameof(entityType), entityType ,"Unsupported entity type.");
			}

			return await GetExistingChangesAsync(timeline, entityChangeIds, cancellationToken).ConfigureAwait(false);
		}

		public async Task<Change[]> GetExistingChangesAsync(
			Timeline timeline,
			string entityType,
			string[] entityKeys,
			CancellationToken cancellationToken)
		{
			if (!entityKeys.Any())
			{
				return new Change[0];
			}

			RandomSequence[] entityChangeIds;
			if (entityType == EntityTypes.Folder)
			{
				// Folders are loaded in full and filtered by key here, while groups and group
				// lists are filtered by key in the database.
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetFoldersAsync(timeline.PublishKey, null, cancellationToken)
					.ConfigureAwait(false))
					.Where(f => entityKeys.Contains(f.Key))
					.Select(f => f.CurrentChangeId)
					.ToArray();
			}
			else if (entityType == EntityTypes.Group)
			{
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetGroupsAsync(timeline.PublishKey, entityKeys, cancellationToken)
					.ConfigureAwait(false))
					.Select(f => f.CurrentChangeId)
					.ToArray();
			}
			else if (entityType == EntityTypes.GroupList)
			{
				entityChangeIds = (await _activityReportDatabase.EntityReportDatabase
					.GetGroupListsAsync(timeline.PublishKey, entityKeys, cancellationToken)
					.ConfigureAwait(false))
					.Select(gl => gl.CurrentChangeId)
					.ToArray();
			}
			else
			{
				// Activities cannot be looked up by key.
				throw new ArgumentOutOfRangeException(nameof(entityType), entityType ,"Unsupported entity type.");
			}

			return await GetExistingChangesAsync(timeline, entityChangeIds, cancellationToken).ConfigureAwait(false);
		}

		public async Task<Change[]> GetExistingChangesAsync(
			Timeline timeline,
			RandomSequence[] changeIds,
			CancellationToken cancellationToken)
		{
			if (!changeIds.Any())
			{
				return new Change[0];
			}

			// Delete changes are dropped, so removed entities read as absent.
			return (await _timelineService.GetChangesAsync(timeline.TimelineKey, changeIds, cancellationToken)
				.ConfigureAwait(false))
				.Changes
				.Where(c => c.ChangeType != ChangeType.Delete)
				.ToArray();
		}

		public async Task<Timeline> AddChangesAsync(
			Timeline timeline,
			Change[] changes,
			CancellationToken cancellationToken)
		{
			// Changes are passed on with the current system and device information and no user id.
			SystemInfo systemInfo = SystemInfo.Current;
			SystemEnvironment systemEnvironment = SystemEnvironment.CreateCurrent(
				systemInfo,
				await _deviceInfoReader.GetDeviceInfoAsync(cancellationToken).ConfigureAwait(false));

			return await _timelineService.AddChangesAsync(
					timeline,
					changes,
					userId: null,
					systemEnvironment,
					forceCreateRootFolder: false,
					cancellationToken)
				.ConfigureAwait(false);
		}
	}
}
