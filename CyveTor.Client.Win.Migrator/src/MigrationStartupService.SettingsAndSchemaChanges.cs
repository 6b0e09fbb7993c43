using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;

internal partial class MigrationStartupService : IStartupService
{
  private void UpdateSettingsFromDatabase(ref DynamicSettings settings, CancellationToken cancellationToken)
  {
    using (DebugTrace.Scope())
    {
      // Query migrated settings count
      int? migratedSettingsCount = this.sourceReader.GetMigratedSettingsCount(TestMigrationKeys.SettingsCount, cancellationToken);
      // Skip out if nothing was migrated
      if (migratedSettingsCount == null || migratedSettingsCount == 0)
        return;
      // Write Migrated Setting
      settings = settings.With(SettingKeys.TestMigratedSettingsCount, migratedSettingsCount);
    }
  }

  private void MigrateSettings(MigrationInfo migrationInfo, ref DynamicSettings settings, CancellationToken cancellationToken)
  {
    using (DebugTrace.Scope())
    {
      // Read settings to migrate
      var settingsServers = sourceReader.GetSettingsServers(this.sourceTagStore, migrationInfo, cancellationToken);
      int? settingsCount = settingsServers.Item1;
      SettingsServerDto[] servers = settingsServers.Item2;

      // Skip out if we got nothing
      if (!servers.Any())
        return;

      // Save the necessary stuff locally in clients settings
      migrationInfo.SetTotalSettingsCount(settingsCount);

      // Takes the first server flagged Active as the preferred one; throws
      // InvalidOperationException if the list is non-empty but none is active, so a source with
      // servers must have one active.
      SettingsServerDto prefferedGroup = servers.First(x => x.Active);

      settings = settings.With(SettingKeys.TestMigratedGroup, prefferedGroup);

      // Remaining servers
      var otherGroups = servers.Except(new[] { prefferedGroup }).ToArray();

      settings = settings.With(SettingKeys.TestMigratedOtherGroups, otherGroups);
    }
  }

  /// <summary>
  /// Whether the requested subset includes the document or computer usage schema keys.
  /// </summary>
  private bool ShouldMigrateUsageLogs(MigrationInfo migrationInfo)
  {
    using (DebugTrace.Scope())
    {
      var required = new[]
                     {
                       Shared.Storage.Timelines.ChangeLogs.Schema.ChangeLogSchemas.Document.GetPackageSchemaUniqueKey(),
                       Shared.Storage.Timelines.ChangeLogs.Schema.ChangeLogSchemas.ComputerUsage.GetPackageSchemaUniqueKey()
                     };
      return migrationInfo.Subset.IsRequested(required);
    }
  }

  private Shared.Storage.Timelines.ChangeLogs.Change[] GetChangesBySchema(
    string tableName,
    Shared.Storage.Timelines.ChangeLogs.Schema.ChangeLogSchema changeLogSchema,
    Dictionary<int, int> folderIdMap,
    Dictionary<int, int> groupIdMap,
    Dictionary<int, string> tagImport,
    Dictionary<string, int> groupKeyIds,
    CancellationToken cancellationToken)
  {
    using (DebugTrace.Scope())
    {
      if (tableName.EqualInvariantIgnoreCase(Shared.Storage.Timelines.ChangeLogs.Schema.ChangeLogSchemas.Document.StoragePackageTableName))
      {
        string[] folderKeys = new[]
                              {
                                DocumentFolderKeys.WebSites.ToString(),
                                DocumentFolderKeys.Files.ToString()
                              };

        var sourceFoldersMap = this.sourceReader.GetFolders(folderKeys, cancellationToken).ToDictionary(x => x.Id);

        // Ensure all folders are present
        var notFoundKeys = folderKeys.Where(x => !sourceFoldersMap.Values.Any(y => y.Key == x)).Select(x => DocumentFolderKeys.GetDisplayKeyFromKeyHash(DocumentFolderKeys.GetKeyHashFromKey(x))).ToArray();
        // Every expected folder key must resolve to a source folder before any change is built, so
        // a missing folder fails the whole transfer instead of leaving a partial change list.
        if (notFoundKeys.Any())
          throw new Exception("Cannot transfer document changelogs: remote folders " + string.Join(", ", notFoundKeys) + " not found");

        var result = new List<Shared.Storage.Timelines.ChangeLogs.Change>();
        // The identity sequence and counter are shared by ref across all folders, so identities
        // keep increasing over the whole table instead of restarting per folder.
        Shared.Storage.RandomSequence identitySequence = null;
        int identity = 0;

        // Iterates in folderKeys order (web sites, then files) rather than map order, so the
        // generated change identities follow a fixed sequence between runs.
        foreach (var folder in folderKeys.Select(x => sourceFoldersMap.Values.First(y => y.Key == x)))
          TryAddFolderChanges(tableName, folder.Id, folderIdMap, sourceFoldersMap, result, ref identitySequence, ref identity);

        return result.ToArray();
      }
      else if (tableName.EqualInvariantIgnoreCase(Shared.Storage.Timelines.ChangeLogs.Schema.ChangeLogSchemas.ComputerUsage.StoragePackageTableName))
      {
        string[] groupKeys = new[]
                             {
                               ComputerUsageKeys.Active.ToString(),
                               ComputerUsageKeys.Away.ToString(),
                               ComputerUsageKeys.SessionLocked.ToString(),
                               ComputerUsageKeys.PowerOff.ToString()
                             };

        var sourceGroupsMap = this.sourceReader.GetGroups(groupKeys, cancellationToken).ToDictionary(x => x.Id);

        // Ensure all groups are present
        var notFoundKeys = groupKeys.Where(x => !sourceGroupsMap.Values.Any(y => y.Key == x)).Select(x => ComputerUsageKeys.GetDisplayKeyFromKeyHash(ComputerUsageKeys.GetKeyHashFromKey(x))).ToArray();
        // As with document folders, all four usage groups (active, away, session locked, power
        // off) must exist or the migration stops here with their display names listed.
        if (notFoundKeys.Any())
          throw new Exception("Cannot transfer computer usage changelogs: remote groups " + string.Join(", ", notFoundKeys) + " not found");

        var result = new List<Shared.Storage.Timelines.ChangeLogs.Change>();
        Shared.Storage.RandomSequence identitySequence = null;
        int identity = 0;

        // Only parent ids absent from the folder id map are fetched, e.g. parents {3, 7} with 3
        // already mapped leads to a lookup of 7 only; an empty result skips the extra source
        // query.
        var requiredParentGroupIds = sourceGroupsMap.Values.Where(x => x.ParentGroupId != null).Select(x => x.ParentGroupId.Value).Distinct().Where(x => !folderIdMap.ContainsKey(x)).ToArray();
        Dictionary<int, SourceFolder> parentFolders = new Dictionary<int, SourceFolder>();
        if (requiredParentGroupIds.Any())
          parentFolders.AddRange(this.sourceReader.GetFolders(requiredParentGroupIds, cancellationToken).ToDictionary(x => x.Id));

        // Processes groups in groupKeys order so output identities are deterministic; the First
        // lookup cannot fail because missing keys were rejected above.
        foreach (var group in groupKeys.Select(x => sourceGroupsMap.Values.First(y => y.Key == x)))
          this.TryAddGroupChange(tableName, changeLogSchema, group.Id, folderIdMap, groupIdMap, tagImport, sourceGroupsMap, parentFolders, result, groupKeyIds, ref identitySequence, ref identity);

        return result.ToArray();
      }
      // Tables other than the document and computer usage change logs yield an empty array rather
      // than an error.
      return new Shared.Storage.Timelines.ChangeLogs.Change[] { };
    }
  }

  private Shared.Storage.Timelines.ChangeLogs.Change[] GetFolderChanges(
    string deviceId,
    int timelineId,
    Dictionary<int, int> folderIdMap,
    Shared.Storage.RandomSequence identitySequence,
    int identity,
    CancellationToken cancellationToken)
  {
    using (DebugTrace.Scope())
    {
      SourceFolder[] folders = this.sourceReader.GetFolders(timelineId, cancellationToken).ToArray();

      // allowedFolderIds drops duplicate ids from the source rows and the folders already in the
      // local map.
      var allowedFolderIds = folders.Select(x => x.Id).Distinct().Where(x => !folderIdMap.ContainsKey(x)).ToArray();

      // When every fetched folder is in the local folder map already there is nothing to add, so
      // an empty array is returned early.
      if (!allowedFolderIds.Any())
        return new Shared.Storage.Timelines.ChangeLogs.Change[] { };

      var result = new List<Shared.Storage.Timelines.ChangeLogs.Change>();

      // Every fetched folder is visited, but only folders whose ids are not in the local map yet
      // are handed over as the lookup, keeping mapped folders out of the changes.
      foreach (var folder in folders)
        TryAddFolderChanges(deviceId, folder.Id, folderIdMap, folders.Where(x => allowedFolderIds.Contains(x.Id)).ToDictionary(x => x.Id), result, ref identitySequence, ref identity);

      return result.ToArray();
    }
  }
}
