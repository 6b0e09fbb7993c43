/*
 * Three concurrent dictionaries, keyed by common key, hold whole common groups, common group ids
 * and common group list ids. Each getter returns null on a miss, and each Update method overwrites
 * any entry already stored for the key. Nothing here removes an entry.
 */
using System.Collections.Concurrent;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	/// <summary>
	/// Common groups and the ids of common groups and group lists, by common key. Common rows
	/// are shared by all reports, so one cache serves every report.
	/// </summary>
	public class SqlActivityReportCache
	{
		private readonly ConcurrentDictionary<ActivityReportCommonKey, ActivityReportCommonGroup> _commonGroups = new ConcurrentDictionary<ActivityReportCommonKey, ActivityReportCommonGroup>();
		private readonly ConcurrentDictionary<ActivityReportCommonKey, int> _commonGroupIds = new ConcurrentDictionary<ActivityReportCommonKey, int>();
		private readonly ConcurrentDictionary<ActivityReportCommonKey, int> _commonGroupListIds = new ConcurrentDictionary<ActivityReportCommonKey, int>();

		public ActivityReportCommonGroup GetCommonGroupByKey(ActivityReportCommonKey key)
		{
			return _commonGroups.TryGetValue(key, out var group) ? group : null;
		}

		public void UpdateCommonGroup(ActivityReportCommonGroup group)
		{
			// The key comes from the group itself, so a later group with the same common key
			// replaces the earlier one.
			_commonGroups[group.CommonKey] = group;
		}

		public int? GetCommonGroupIdByKey(ActivityReportCommonKey key)
		{
			// A nullable result separates a miss from a cached id such as 0.
			// GetCommonGroupIdsOrCommonGroupListIdsAsync queries the database only for keys where
			// this returns null.
			return _commonGroupIds.TryGetValue(key, out var id) ? id : (int?)null;
		}

		public void UpdateCommonGroupId(ActivityReportCommonKey key, int commonId)
		{
			_commonGroupIds[key] = commonId;
		}

		public int? GetCommonGroupListIdByKey(ActivityReportCommonKey key)
		{
			return _commonGroupListIds.TryGetValue(key, out var id) ? id : (int?)null;
		}

		public void UpdateCommonGroupListId(ActivityReportCommonKey key, int commonId)
		{
			_commonGroupListIds[key] = commonId;
		}
	}
}
