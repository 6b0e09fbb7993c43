/*
 * Converts statistics read from a source database into target StatisticsGroupDto objects.
 * ReadStatisticsGroups reads the source tables once into arrays and matches rows by id in memory;
 * only groups and folders are fetched from the reader for each statistic. Each statistic takes one
 * of three shapes: grouped when a grouped-statistics row exists, top when a top row exists, and
 * otherwise a plain DTO. The statistic's timeline, matched to a change-log schema, gives the base
 * path used for group keys and folder path tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Shared.Storage.Timelines.ChangeLogs.Schema;

static class StatisticsMigrator {

    /// <summary>
    /// Filled once by the static constructor. GetKindValue uses it in reverse, looking up a Kind by
    /// its string name.
    /// </summary>
    private static readonly BiDictionary<Kind, string> KindNames;

    static StatisticsMigrator() {
        var kindNames = new BiDictionary<Kind, string>();
        kindNames.Add(Kind.Primary, "key1");
        kindNames.Add(Kind.Secondary, "key2");
        kindNames.Add(Kind.Tertiary, "key3");
        kindNames.Add(Kind.Quaternary, "key4");
        KindNames = kindNames;
    }

    public static StatisticsGroupDto[] ReadStatisticsGroups(SourceDatabaseReader reader,
                                                            CancellationToken cancelToken) {
        // Each read is turned into an array, so the nested loops below scan memory instead of
        // enumerating the reader again. All six reads finish before any mapping starts.
        var sourceStatisticsGroups = reader.ReadStatisticsGroups(cancelToken).ToArray();
        var sourceStatistics = reader.ReadStatistics(cancelToken).ToArray();
        var sourceStatisticsTop = reader.ReadStatisticsTop(cancelToken).ToArray();
        var sourceGroupedStatistics = reader.ReadGroupedStatistics(cancelToken).ToArray();
        var sourceGroupedStatisticsGroups = reader.ReadGroupedStatisticsGroups(cancelToken).ToArray();
        var sourceTimelines = reader.ReadTimelines(cancelToken).ToArray();

        var result = new List<StatisticsGroupDto>();
        foreach (var statisticsGroup in sourceStatisticsGroups) {
            var groupStatistics = sourceStatistics.Where(x => statisticsGroup.Id == x.StatisticsGroupId);
            var items = new List<StatisticsDto>();
            foreach (var statistics in groupStatistics) {
                // Only the first matching row is used for each of these lookups, and each is null
                // when nothing matches.
                var topStatistics = sourceStatisticsTop.FirstOrDefault(x => x.StatisticsId == statistics.Id);
                var timeline = sourceTimelines.FirstOrDefault(x => x.Id == statistics.TimelineId);
                var grandGroup = sourceGroupedStatistics.FirstOrDefault(x => x.StatisticsId == statistics.Id);
                // basePath is null when the statistic has no timeline. A timeline name that
                // matches no schema throws, which stops the whole read.
                string basePath = timeline != null ? GetTimelineNameWithoutExtension(timeline) : null;

                // The grouped case is checked before the top case, so a statistic with both kinds
                // of row becomes a grouped statistic only.
                if (grandGroup != null) {
                    var grandGroupedStatisticsGroups = sourceGroupedStatisticsGroups.Where(x => x.StatisticsId == statistics.Id).ToArray();
                    // A grouped-groups row can contribute a group id, a folder id, or both.
                    var groupTokens = grandGroupedStatisticsGroups.Where(x => x.GroupId.HasValue).Select(x => x.GroupId.Value).ToArray();
                    var folderTokens = grandGroupedStatisticsGroups.Where(x => x.FolderId.HasValue).Select(x => x.FolderId.Value).ToArray();

                    SourceGroup[] sourceGroups = groupTokens.Any()
                                                     ? reader.ReadGroups(groupTokens, cancelToken).ToArray()
                                                     : new SourceGroup[0];
                    var groupFolderTokens = sourceGroups.Where(x => x.FolderId.HasValue).Select(x => x.FolderId.Value).ToArray();

                    Dictionary<int, string> folders;
                    if (groupFolderTokens.Any() || folderTokens.Any()) {
                        // Folder ids from the groups and the direct folder ids are merged so one
                        // reader call covers both. For example, group folders {3,5} and direct
                        // folders {5,7} request {3,5,7}. The dictionary maps each folder id to its
                        // path token.
                        folders = reader.ReadFolders(groupFolderTokens.Union(folderTokens).Distinct().ToArray(), cancelToken)
                                        .ToDictionary(x => x.Id, x => GetFolderPathToken(basePath, x));
                    }
                    else {
                        folders = new Dictionary<int, string>();
                    }

                    // Each group becomes a key DTO. Its storage key uses the base path and the
                    // group's folder token, which is null when the group has no folder or the
                    // folder was not returned.
                    var grandGroups = sourceGroups.Select(x => new StatisticsGroupKeyDto(
                        GetGroupKey(basePath, x),
                        StorageKey.Create(basePath,
                                          null,
                                          x.FolderId.HasValue ? folders.GetValueOrDefault(x.FolderId.Value) : null))).ToArray();
                    // Keeps the order of folderTokens. A folder id the reader did not return
                    // becomes a null entry.
                    var parentTokens = folderTokens.Select(x => folders.GetValueOrDefault(x)).ToArray();

                    // A new random GUID is generated for every grouped statistic, so two runs give
                    // different ids.
                    items.Add(StatisticsDto.CreateGroupStatisticsDto(
                        Guid.NewGuid().ToString(),
                        statistics.Name,
                        statistics.Type,
                        basePath,
                        statistics.Title,
                        grandGroups,
                        parentTokens,
                        grandGroup.GroupBy,
                        statistics.Settings));
                    continue;
                }

                if (topStatistics != null) {
                    // The single folder is read on its own. Single throws if the reader returns no
                    // folder or more than one.
                    string folderPath = topStatistics.FolderId.HasValue
                                            ? GetFolderPathToken(basePath,
                                                                 reader.ReadFolders(new[] {topStatistics.FolderId.Value}, cancelToken).Single())
                                            : null;
                    items.Add(StatisticsDto.CreateTopStatisticsDto(
                        statistics.Name,
                        statistics.Type,
                        basePath,
                        statistics.Title,
                        topStatistics.Count,
                        StatisticsItemTypes.FromSource(topStatistics.ItemType),
                        folderPath));
                    continue;
                }

                // Fallback for a statistic that is neither grouped nor top. Only name, type and
                // title are carried over, and the path and every option stay null.
                items.Add(new StatisticsDto(
                    null,
                    statistics.Name,
                    statistics.Type,
                    null,
                    statistics.Title,
                    (int?)null,
                    (int?)null,
                    null,
                    null,
                    null,
                    null,
                    (bool?)null));
            }

            // The group id is passed as 0, and the update time is the UTC time of this run, not a
            // value from the source.
            var @group = new StatisticsGroupDto(
                0,
                statisticsGroup.Name,
                statisticsGroup.Title,
                statisticsGroup.Description,
                statisticsGroup.Color,
                statisticsGroup.Order,
                null,
                DateTime.UtcNow,
                items);
            result.Add(@group);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Calls SourceGroup.GetParts and keeps only the key, discarding the other parts.
    /// </summary>
    private static string GetGroupKey(string path, SourceGroup group) {
        string key;
        string name;
        string folder;
        KeyValuePair<string, object>[] attributes;
        SourceGroup.GetParts(path, group, out key, out name, out folder, out attributes);
        return key;
    }

    /// <summary>
    /// Keeps only the path to append from SourceFolder.GetParts.
    /// </summary>
    private static string GetFolderPathToken(string path, SourceFolder folder) {
        string pathToAppend;
        string key;
        string regularName;
        SourceFolder.GetParts(path, folder, out pathToAppend, out key, out regularName);
        return pathToAppend;
    }

    /// <summary>
    /// Reverse lookup from a name to a Kind, then to an int. For example, "key3" gives Tertiary,
    /// which is 2.
    /// </summary>
    private static int GetKindValue(string name) {
        return (int)KindNames.GetLeft(name);
    }

    /// <summary>
    /// Compares each schema file name without its extension to the timeline name, using ordinal,
    /// case-sensitive string.Equals. On a match this returns that same stem, and it throws when no
    /// schema matches.
    /// </summary>
    private static string GetTimelineNameWithoutExtension(SourceTimeline sourceTimeline) {
        var storageTimelineSchema = ChangeLogSchemas.All.FirstOrDefault(
            x => string.Equals(Path.GetFileNameWithoutExtension(x.FileName), sourceTimeline.Name));
        if (storageTimelineSchema is null) {
            throw new Exception("Invalid timeline naming '" + sourceTimeline.Name + "'");
        }

        return Path.GetFileNameWithoutExtension(storageTimelineSchema.FileName);
    }

    /// <summary>
    /// The explicit values 0 to 3 are the ints that GetKindValue returns.
    /// </summary>
    internal enum Kind {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
        Quaternary = 3,
    }

}
