using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Properties;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    private Change[] BuildChanges(string deviceId, ChangeLogSchema changeLogSchema, SourceActivity[] sourceActivities, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, string> tagImport, Dictionary<string, int> groupKeyIds, Dictionary<string, int> groupListKeyIds, Dictionary<int, int> activityIdMap, RandomSequence random, int lastEntityId, CancellationToken cancellationToken)
    {
      // Cancellation is checked before each source read and not inside the build loop.
      cancellationToken.ThrowIfCancellationRequested();

      // Migrate group lists first.
      var sourceGroupListIds = sourceActivities.Where(predicate: delegate(SourceActivity v)
      {
        return v.GroupListId.HasValue;
      }).Select(selector: delegate(SourceActivity v)
      {
        return v.GroupListId.Value;
      }).Distinct().Where(predicate: delegate(int v)
      {
        // Exclude if we already have it.
        return groupListIdMap.ContainsKey(key: v) == false;
      }).ToArray();

      var groupLists = new Dictionary<int, SourceGroupList>();

      if (sourceGroupListIds.Any() == true)
      {
        sourceReader.GetGroupLists(sourceGroupListIds, cancellationToken).Each(delegate(SourceGroupList v)
        {
          groupLists.Add(key: v.Id, value: v);
        });

        // Ids that were requested but not returned by the reader are only logged. Activities that
        // use them are skipped in the loop below.
        var ignored = sourceGroupListIds.Where(predicate: delegate(int v)
        {
          return groupLists.ContainsKey(key: v) == false;
        }).ToArray();

        if (ignored.Any() == true)
        {
          // Source group lists errors.
          Logger.Error((string.Format(Resources.SourceGroupListsIgnored, string.Join(separator: ", ", values: ignored), Environment.NewLine)));
        }
      }

      cancellationToken.ThrowIfCancellationRequested();
      // Includes the groups referenced by the loaded group lists, not only the groups set directly
      // on activities.
      var sourceGroupIds = sourceActivities.Where(predicate: delegate(SourceActivity v)
      {
        return v.GroupId.HasValue;
      }).Select(selector: delegate(SourceActivity v)
      {
        return v.GroupId.Value;
      }).Concat(second: groupLists.Values.SelectMany(selector: v =>
      {
        return v.GroupIds;
      })).Distinct().Where(predicate: delegate(int v)
      {
        return groupIdMap.ContainsKey(key: v) == false;
      }).ToArray();

      var groups = new Dictionary<int, SourceGroup>();

      if (sourceGroupIds.Any() == true)
      {
        sourceReader.GetGroups(sourceGroupIds, cancellationToken).Each(delegate(SourceGroup v)
        {
          groups.Add(key: v.Id, value: v);
        });

        var ignored = sourceGroupIds.Where(predicate: delegate(int v)
        {
          return groups.ContainsKey(key: v) == false;
        }).ToArray();

        if (ignored.Any() == true)
        {
          // Source group errors.
          Logger.Error((string.Format(Resources.SourceGroupsIgnored, string.Join(separator: ", ", values: ignored), Environment.NewLine)));
        }
      }

      cancellationToken.ThrowIfCancellationRequested();
      var folderIds = groups.Values.Where(predicate: v => v.FolderId.HasValue).Select(selector: v => v.FolderId.Value).Distinct().Where(predicate: delegate(int v)
      {
        return folderIdMap.ContainsKey(key: v) == false;
      }).ToArray();

      var folders = new Dictionary<int, SourceFolder>();

      if (folderIds.Any() == true)
      {
        sourceReader.GetFolders(folderIds, cancellationToken).Each(delegate(SourceFolder v)
        {
          folders.Add(key: v.Id, value: v);
        });

        var ignored = folderIds.Where(predicate: delegate(int v)
        {
          return folders.ContainsKey(key: v) == false;
        }).ToArray();

        if (ignored.Any() == true)
        {
          // Source folder errors.
          Logger.Error((string.Format(Resources.SourceFoldersIgnored, string.Join(separator: ", ", values: ignored), Environment.NewLine)));
        }
      }

      var changes = new List<Change>();

      foreach (var sourceActivity in sourceActivities)
      {
        if (sourceActivity.GroupId.HasValue == true)
        {
          var ok = TryAddGroupChange(deviceId, changeLogSchema, sourceActivity.GroupId.Value, folderIdMap, groupIdMap, tagImport, groups, folders, changes, groupKeyIds, ref random, ref lastEntityId);

          // An activity whose group cannot be resolved produces no change at all.
          if (ok == false)
          {
            continue;
          }
        }

        if (sourceActivity.GroupListId.HasValue == true)
        {
          var ok = this.TryAddGroupChanges(deviceId, changeLogSchema, sourceActivity.GroupListId.Value, folderIdMap, groupIdMap, groupListIdMap, tagImport, groupLists, groups, folders, changes, groupKeyIds, groupListKeyIds, ref random, ref lastEntityId);

          if (ok == false)
          {
            continue;
          }
        }

        var entityValues = BuildActivityValues(deviceId, sourceActivity, tagImport, groupIdMap, groupListIdMap, activityIdMap);

        if (entityValues == null)
        {
          continue;
        }

        random = random?.Next() ?? RandomSequence.Create();

        var change = CreateChange(random, EntityTypes.Activity, ++lastEntityId, entityValues);

        changes.Add(item: change); // Push to the queue.

        // Only the application timeline records the mapping from old to new activity ids.
        if (string.Equals(changeLogSchema.Type.Name, ChangeLogSchemas.Application.Type.Name) == false)
        {
          continue;
        }

        activityIdMap[key: sourceActivity.Id] = change.EntityId;
      }

      return changes.ToArray();
    }
    /// <summary>
    /// Creates the change for one group list after making sure each of its groups exists, and
    /// records the new id in groupListIdMap and groupListKeyIds. Returns false when the list or any
    /// of its groups cannot be resolved.
    /// </summary>
    private bool TryAddGroupChanges(string deviceId, ChangeLogSchema changeLogSchema, int groupListId, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, string> tagImport, Dictionary<int, SourceGroupList> groupLists, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupKeyIds, Dictionary<string, int> groupListKeyIds, ref RandomSequence random, ref int lastEntityId)
    {
      // Migrate the source group list.
      if (groupLists.TryGetValue(key: groupListId, value: out var sourceGroupList) == false)
      {
        // Source group list missing or already migrated.
        return groupListIdMap.ContainsKey(key: groupListId);
      }

      foreach (var groupId in sourceGroupList.GroupIds)
      {
        var ok = TryAddGroupChange(deviceId, changeLogSchema, groupId, folderIdMap, groupIdMap, tagImport, groups, folders, changes, groupKeyIds, ref random, ref lastEntityId);

        if (ok == false)
        {
          // Stops at the first group that fails. Changes already added for earlier groups of this
          // list stay in the output.
          return false;
        }
      }

      var entityValues = BuildGroupListValues(sourceGroupList, groupIdMap);
      // The key is the list's group ids joined in their stored order, so two source lists with the
      // same groups in the same order share one new group list.
      var key = string.Join(separator: StringTable.GetString(5760), values: entityValues.GetValue<int[]>(changeLogSchema.Entities[EntityTypes.GroupList].KeyPropertyName));

      if (groupListKeyIds.ContainsKey(key: key) == true)
      {
        // A group list with the same groups exists already.
        var existingId = groupListKeyIds[key: key];
        groupListIdMap[key: sourceGroupList.Id] = existingId;
        // Removing the entry sends later lookups of this id to the map check at the top.
        groupLists.Remove(key: sourceGroupList.Id);
        return true;
      }

      // The sequence advances before every change (the first one starts it) and is passed by ref,
      // so the caller continues from the advanced state.
      random = random?.Next() ?? RandomSequence.Create();
      // The pre-increment gives each change its own entity id, one higher than the last; ref
      // carries the counter back to the caller.
      var change = CreateChange(random, EntityTypes.GroupList, ++lastEntityId, entityValues);

      groupListKeyIds[key: key] = change.EntityId;
      groupListIdMap[key: sourceGroupList.Id] = change.EntityId;
      changes.Add(item: change); // Push to the queue.
      groupLists.Remove(key: sourceGroupList.Id);

      return true;
    }
    /// <summary>
    /// Creates the folder change once. Later calls find the folder removed from folders and fall
    /// back to folderIdMap.
    /// </summary>
    private static bool TryAddFolderChanges(string deviceId, int sourceFolderId, Dictionary<int, int> folderIdMap, Dictionary<int, SourceFolder> folders, List<Change> changes, ref RandomSequence random, ref int lastEntityId)
    {
      if (folders.TryGetValue(key: sourceFolderId, value: out var sourceFolder) == false)
      {
        // Required folder missing in the source or already migrated.
        return folderIdMap.ContainsKey(key: sourceFolderId);
      }

      random = random?.Next() ?? RandomSequence.Create();

      var change = CreateChange(random, EntityTypes.Folder, ++lastEntityId, BuildFolderValues(deviceId, sourceFolder));

      folderIdMap[key: sourceFolder.Id] = change.EntityId;
      changes.Add(item: change); // Push to the queue.
      folders.Remove(key: sourceFolder.Id);

      return true;
    }
    /// <summary>
    /// Gets the entity key of a change.
    /// </summary>
    public static EntityKeyItem BuildEntityKey(Change change, ChangeLogSchema changeLogSchema)
    {
      var keyPropertyName = changeLogSchema.Entities[change.EntityType].KeyPropertyName;
      if (keyPropertyName != null)
      {
        // LocalId must have a value here, or .Value throws.
        return new EntityKeyItem(change.EntityType, ToDisplayText(change.NewValues.GetValue<object>(keyPropertyName)), change.LocalId.Value, change.EntityId);
      }
      // Not supported.
      return null;
    }
    private static string ToDisplayText(object value)
    {
      // The key value is shown as trimmed text.
      return Convert.ToString(value).Trim();
    }
    /// <summary>
    /// Creates the change for one group after making sure its folder exists, and records the new
    /// id in groupIdMap and groupKeyIds. Returns false when the group or its folder cannot be
    /// resolved.
    /// </summary>
    private bool TryAddGroupChange(string deviceId, ChangeLogSchema changeLogSchema, int groupId, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, string> tagImport, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupKeyIds, ref RandomSequence random, ref int lastEntityId)
    {
      if (groups.TryGetValue(key: groupId, value: out var sourceGroup) == false)
      {
        // Source group missing or already migrated.
        return groupIdMap.ContainsKey(key: groupId);
      }

      if (sourceGroup.FolderId.HasValue && TryAddFolderChanges(deviceId, sourceGroup.FolderId.Value, folderIdMap, folders, changes, ref random, ref lastEntityId) == false)
      {
        return false;
      }

      var entityValues = new ChangeValues(new Dictionary<string, object>
      {
        { "Key", sourceGroup.Key },
        { "Name", sourceGroup.Name },
        { "FolderId", sourceGroup.FolderId.HasValue ? folderIdMap[sourceGroup.FolderId.Value] : (int?)null },
        { "TagKeys", sourceGroup.TagKeys },
        { "Color", sourceGroup.Color },
        { "DeviceId", deviceId },
      });
      var key = ToDisplayText(entityValues.GetValue<object>(changeLogSchema.Entities[EntityTypes.Group].KeyPropertyName));

      if (groupKeyIds.TryGetValue(key, out var existingId))
      {
        // A group with the same key exists already.
        groupIdMap[key: sourceGroup.Id] = existingId;
        groups.Remove(key: sourceGroup.Id);
        return true;
      }

      random = random?.Next() ?? RandomSequence.Create();
      var change = CreateChange(random, EntityTypes.Group, ++lastEntityId, entityValues);

      groupKeyIds[key: key] = change.EntityId;
      groupIdMap[key: sourceGroup.Id] = change.EntityId;
      // The group's tags, by the new group id, for the activities of the group.
      tagImport[key: change.EntityId] = string.Join(",", sourceGroup.TagKeys ?? new string[0]);
      changes.Add(item: change); // Push to the queue.
      groups.Remove(key: sourceGroup.Id);

      return true;
    }
    /// <summary>
    /// The values of an activity: its times and name, its group or group list under their new ids,
    /// the tags of its group, and the values of its text data. Null when its group or group list
    /// was not migrated.
    /// </summary>
    private static ChangeValues BuildActivityValues(string deviceId, SourceActivity sourceActivity, Dictionary<int, string> tagImport, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, int> activityIdMap)
    {
      int groupId = 0, groupListId = 0;
      if (sourceActivity.GroupId.HasValue && groupIdMap.TryGetValue(sourceActivity.GroupId.Value, out groupId) == false)
      {
        return null;
      }

      if (sourceActivity.GroupListId.HasValue && groupListIdMap.TryGetValue(sourceActivity.GroupListId.Value, out groupListId) == false)
      {
        return null;
      }

      var values = new Dictionary<string, object>
      {
        { "StartTime", sourceActivity.StartTime },
        { "EndTime", sourceActivity.EndTime },
        { "DisplayName", sourceActivity.DisplayName },
        { "GroupId", sourceActivity.GroupId.HasValue ? groupId : (int?)null },
        { "GroupListId", sourceActivity.GroupListId.HasValue ? groupListId : (int?)null },
        { "Tags", sourceActivity.GroupId.HasValue ? tagImport.GetValueOrDefault(groupId) : null },
        { "DeviceId", deviceId },
      };
      foreach (var value in SourceEntityTextDataHelper.GetMappedValuesFromTextData(sourceActivity.TextData, activityIdMap))
      {
        values[value.Key] = value.Value;
      }

      return new ChangeValues(values);
    }
    /// <summary>
    /// The values of a group list: its groups under their new ids, in stored order.
    /// </summary>
    private static ChangeValues BuildGroupListValues(SourceGroupList sourceGroupList, Dictionary<int, int> groupIdMap)
    {
      return new ChangeValues(new Dictionary<string, object>
      {
        { "GroupIds", sourceGroupList.GroupIds.Select(x => groupIdMap[x]).ToArray() },
      });
    }
    /// <summary>
    /// The values of a folder: its key, name and parent folder's key.
    /// </summary>
    private static ChangeValues BuildFolderValues(string deviceId, SourceFolder sourceFolder)
    {
      return new ChangeValues(new Dictionary<string, object>
      {
        { "Key", sourceFolder.Key },
        { "Name", sourceFolder.Name },
        { "ParentKey", sourceFolder.ParentFolderKey },
        { "DeviceId", deviceId },
      });
    }
    /// <summary>
    /// A change that creates an entity: the entity id is also its local id.
    /// </summary>
    private static Change CreateChange(RandomSequence random, string entityType, int id, ChangeValues values)
    {
      return new Change(random, ChangeType.Create, entityType, id, id, DateTimeOffset.UtcNow, values, null);
    }
}
