/*
 * Reads a SQL Server Compact database (its rows come through SqlCeDataReader) and turns them into
 * Source objects for the migrate command. The constructor builds one connection string, and every
 * public method opens its own connection through OpenConnection and disposes it before returning,
 * so no connection is shared between calls. The methods that return sequences are iterators:
 * nothing runs until enumeration starts, and the connection and reader stay open until the caller
 * finishes or disposes the enumeration. Settings stored as a single JSON value under a key are
 * deserialized with the shared JsonSettingsProvider settings, and null comes back when the query
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Oblatix.CyveTor.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Set once in the constructor and read by every connection this reader opens, so changing
        /// the database path or password means creating a new reader.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// An empty or whitespace-only password leaves nothing after "Password=". Any other
        /// password is wrapped in double quotes, with each quote inside it doubled, so a semicolon
        /// or quote in it stays part of the value; for example ab"c becomes "ab""c". The maximum
        /// database size is a fixed value and does not depend on the arguments.
        /// </summary>
        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // http://www.connectionstrings.com/sql-server-2008-compact-edition/
            connectionString = $"Data Source={databasePath}; Max Database Size=4091; Password={(string.IsNullOrWhiteSpace(databasePassword) ? string.Empty : "\"" + databasePassword.Replace("\"", "\"\"") + "\"")}";
        }

        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            // The NDC scope and the connection are both disposed when the block ends, including
            // when deserialization throws.
            using (logger.AddToNdc("GetDatabaseSettings"))
            using (var connection = OpenConnection(cancellationToken))
            {
                // Cancellation is checked only once, after the connection opens and before the
                // query runs. A cancel that arrives later does not stop the query or the
                // deserialization.
                cancellationToken.ThrowIfCancellationRequested();
                var selectStatement = "SELECT Value FROM DatabaseSettings WHERE [Key] = 'DatabaseSettings'";
                var json = connection.ExecuteScalar<string>(selectStatement);
                // A null scalar returns null instead of settings, so callers must handle a null
                // result. A non-null value that is not valid JSON for SourceDatabaseSettings makes
                // JsonConvert throw.
                return json == null ? null : JsonConvert.DeserializeObject<SourceDatabaseSettings>(json, JsonSettingsProvider.GetSettings());
            }
        }

        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            // CategoryField is selected twice, as TimelineKey and as CategoryFieldName, so
            // AsSourceTimeline can read the same value under both column names.
            const string selectStatement = @"
            SELECT 
                Id, 
                CategoryField AS TimelineKey, 
                Name, 
                Description, 
                Premade, 
                Intervals, 
                UseRecordingTags, 
                ReadOnly, 
                Active, 
                HideFully, 
                RecentSearches, 
                FlatFolderExpanded, 
                CategoryField AS CategoryFieldName, 
                CategoryValue, 
                WeekStart, 
                PauseWhenScreenLocked, 
                KeepDataForWeeks, 
                IsDefaultTimeline,
                CcId,
                IsTagUserTimeline,
                IsTagUserStatisticsTimeline,
                WritebackTagStatisticsType,
                WritebackTagStatisticsList,
                WritebackEventsFolderNames,
                LastModifiedAt,
                LastModifiedComputerName,
                InitialSearchString,
                InitialSearchIsValid,
                BonsaiBlobStoreCleanedRevisionLimit,
                SyncDatabase,
                SyncMode
            FROM Timeline
            ORDER BY Id";

            using (logger.AddToNdc("GetTimelines"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
            {
                // The token is passed only to OpenConnection, and the loop does not check it. Once
                // rows start flowing, only the caller stopping the enumeration ends the read
                // early.
                while (reader.Read())
                    yield return reader.AsSourceTimeline();
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            // The LEFT JOIN keeps folders that have no matching GroupList row; for those folders,
            // GroupIds and GroupListIds come back as null.
            const string selectStatement = @"
            SELECT f.Id, f.TimelineId, f.FolderKey, f.ParentFolderKey, f.Name, l.GroupIds, f.GroupListFlag, l.GroupListIds
            FROM Folder f 
            LEFT JOIN GroupList l ON f.GroupListId = l.Id WHERE f.TimelineId = @timelineId
            ORDER BY f.FolderKey";
            // The timeline id is bound as the @timelineId parameter and is not concatenated into
            // the SQL text.
            var parameters = new Dictionary<string, object>
            {
                { "timelineId", timelineId }
            };

            using (logger.AddToNdc("GetFolders"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement, parameters))
            {
                while (reader.Read())
                    yield return reader.AsSourceFolder();
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            const string selectStatement = @"
            SELECT f.Id, f.TimelineId, f.FolderKey, f.ParentFolderKey, f.Name, l.GroupIds, f.GroupListFlag, l.GroupListIds
            FROM Folder f 
            LEFT JOIN GroupList l ON f.GroupListId = l.Id WHERE f.Id IN ({0}) 
            ORDER BY f.FolderKey";
            // One numbered parameter is created per id. For example, ids {12, 40} give folderId0 =
            // 12 and folderId1 = 40. FormatSqlWithParameters then fills the {0} placeholder in the
            // statement using this dictionary.
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < folderIds.Length; i++)
                parameters[$"folderId{i}"] = folderIds[i];

            using (logger.AddToNdc("GetFolders"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(FormatSqlWithParameters(selectStatement, parameters), parameters))
            {
                while (reader.Read())
                    yield return reader.AsSourceFolder();
            }
        }

        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            const string selectStatement = @"
            SELECT f.Id, f.TimelineId, f.FolderKey, f.ParentFolderKey, f.Name, l.GroupIds, f.GroupListFlag, l.GroupListIds
            FROM Folder f 
            LEFT JOIN GroupList l ON f.GroupListId = l.Id WHERE f.FolderKey IN ({0}) 
            ORDER BY f.FolderKey";
            var parameters = new Dictionary<string, object>();
            // Keys are numbered the same way as the ids, giving folderKey0, folderKey1 and so on.
            // Results come back sorted by FolderKey, not in the order the keys were given.
            for (var i = 0; i < folderKeys.Length; i++)
                parameters[$"folderKey{i}"] = folderKeys[i];

            using (logger.AddToNdc("GetFolders"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(FormatSqlWithParameters(selectStatement, parameters), parameters))
            {
                while (reader.Read())
                    yield return reader.AsSourceFolder();
            }
        }

        /// <summary>
        /// GroupKey is aliased to Key, and an empty LegacyTagNames column is added, so
        /// AsSourceGroup sees the same column names it expects. A group with no GroupAspects row
        /// still comes back, with no TagKeys and null Colors. A group with several aspect rows comes
        /// back once, with the tag keys of all its rows.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            // ORDER BY g.Id keeps all joined aspect rows of one group next to each other.
            // MergeAspectRows relies on this to combine them.
            const string selectStatement = @"
            SELECT g.Id, g.GroupKey AS ""Key"", g.Name, g.Description, a.TagKey AS TagKeys, '' AS LegacyTagNames, a.Colors
            FROM [Group] g 
            LEFT JOIN GroupAspects a ON a.GroupKey = g.GroupKey WHERE g.Id IN ({0}) 
            ORDER BY g.Id";
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < groupIds.Length; i++)
                parameters[$"groupId{i}"] = groupIds[i];

            // The reader is wrapped by MergeAspectRows, so each yielded item can cover several
            // database rows.
            using (logger.AddToNdc("GetGroups"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(FormatSqlWithParameters(selectStatement, parameters), parameters))
            {
                foreach (var group in MergeAspectRows(reader))
                    yield return group;
            }
        }

        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            // This query sorts by GroupKey instead of Id. All rows produced from one Group row
            // share its key, so they stay adjacent for MergeAspectRows.
            const string selectStatement = @"
            SELECT g.Id, g.GroupKey AS ""Key"", g.Name, g.Description, a.TagKey AS TagKeys, '' AS LegacyTagNames, a.Colors
            FROM [Group] g 
            LEFT JOIN GroupAspects a ON a.GroupKey = g.GroupKey WHERE g.GroupKey IN ({0}) 
            ORDER BY g.GroupKey";
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < groupKeys.Length; i++)
                parameters[$"groupKey{i}"] = groupKeys[i];

            using (logger.AddToNdc("GetGroups"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(FormatSqlWithParameters(selectStatement, parameters), parameters))
            {
                foreach (var group in MergeAspectRows(reader))
                    yield return group;
            }
        }

        /// <summary>
        /// The rows of one group follow each other (the queries order by the group), so each group is
        /// yielded once its last row is read.
        /// </summary>
        private static IEnumerable<SourceGroup> MergeAspectRows(System.Data.SqlServerCe.SqlCeDataReader reader)
        {
            // Holds the group being built until a row with a different Id shows up.
            SourceGroup current = null;
            while (reader.Read())
            {
                var group = reader.AsSourceGroup();
                // Example: rows with Ids 5, 5, 7. The second row with Id 5 is merged into the
                // first. The row with Id 7 causes the merged group 5 to be yielded, and then 7
                // becomes the current group.
                if (current != null && current.Id == group.Id)
                {
                    // MergeAspects folds this row's aspect data into the group already held. The
                    // object built from the duplicate row is then dropped.
                    current.MergeAspects(group);
                    continue;
                }
                if (current != null)
                    yield return current;
                current = group;
            }
            // The last group has no following row to trigger its yield, so it is yielded here. If
            // the reader has no rows, current stays null and nothing is yielded.
            if (current != null)
                yield return current;
        }

        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            // Only ids that exist come back, sorted by Id, so missing ids are left out without an
            // error.
            const string selectStatement = @"
            SELECT Id, TimelineId, SyncId, GroupIds FROM GroupList WHERE Id IN ({0}) 
            ORDER BY Id";
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < groupListIds.Length; i++)
                parameters[$"groupListId{i}"] = groupListIds[i];

            using (logger.AddToNdc("GetGroupLists"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(FormatSqlWithParameters(selectStatement, parameters), parameters))
            {
                while (reader.Read())
                    yield return reader.AsSourceGroupList();
            }
        }

        /// <summary>
        /// Counts the timeline's activities. The TOP 1 branch adds at most one row whose EndTime is
        /// '9999-12-31'. UNION removes duplicate IDs, so an ID matched by both branches is counted once.
        /// </summary>
        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            // Whether rows dated '9999-12-31' also match the second branch depends on
            // MigrateConfiguration.MaximumDateTime. For example, if that value is earlier than
            // 9999-12-31, then 3 ended rows plus 2 rows at '9999-12-31' count as 3 + 1 = 4.
            const string selectStatement = @"
        SELECT COUNT(m.ID) FROM (
            SELECT TOP 1 ID FROM Measurement WHERE TimelineId = @timelineId AND EndTime = '9999-12-31'
            UNION
            SELECT ID FROM Measurement WHERE TimelineId = @timelineId AND EndTime < @maxDate
        ) m";
            using (this.logger.AddToNdc("CountActivities"))
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // ExecuteScalar<int> turns the single COUNT value into the result. The count is
                // always one row, and it is 0 for a timeline with no measurements.
                return connection.ExecuteScalar<int>(selectStatement,
                    new KeyValuePair<string, object>("timelineId", timelineId),
                    new KeyValuePair<string, object>("maxDate", MigrateConfiguration.MaximumDateTime));
            }
        }

        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            // All of the timeline's measurements are returned, sorted by ID. The LEFT JOIN keeps
            // measurements whose GroupListId has no matching GroupList, with null GroupIds and
            // GroupListIds.
            const string selectStatement = @"
            SELECT m.Id, m.TimelineId, m.StartTime, m.RawEndTime, m.StartTimeZoneOffset, m.EndTimeZoneOffset, m.GroupListId, m.ModificationIndex, l.GroupIds, l.GroupListIds 
            FROM Measurement m 
            LEFT JOIN GroupList l ON m.GroupListId = l.Id WHERE m.TimelineId = @timelineId
            ORDER BY m.ID";
            var parameters = new Dictionary<string, object>
            {
                { "timelineId", timelineId },
                { "maxDate", MigrateConfiguration.MaximumDateTime }

            };

            // The connection stays open for the whole enumeration. If the caller writes elsewhere
            // while iterating, the source stays open for that time.
            using (logger.AddToNdc("GetActivities"))
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement, parameters))
            {
                while (reader.Read())
                    yield return reader.AsSourceActivity();
            }
        }

        public void AssertPassword(CancellationToken cancellationToken)
        {
            // Opening the connection is the only check. A wrong password surfaces as whatever
            // OpenConnection throws, and on success the connection is closed at once without any
            // query.
            using (OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            // There is no ORDER BY, so rows arrive in whatever order the database returns them.
            const string selectStatement = "SELECT TagKey, Colors, Tag1, Tag2, Tag3 FROM GroupAspects";

            using (this.logger.AddToNdc("GetGroupStatistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceDbGroupStatistics();
        }

        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            // Same columns as GroupStatistics but read from TopAspects, and each row is mapped to
            // a SourceDbTopStatistics.
            const string selectStatement = "SELECT TagKey, Colors, Tag1, Tag2, Tag3 FROM TopAspects";

            using (this.logger.AddToNdc("GetTopStatistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceDbTopStatistics();
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            // TreeLevel and ParentGroupKey are returned as stored, and no tree is built here.
            // There is no ORDER BY, so parents are not guaranteed to come before children.
            const string selectStatement = @"
            SELECT 
                GroupKey, 
                ParentGroupKey, 
                TreeLevel 
            FROM 
                GroupStatisticsGroup";

            using (this.logger.AddToNdc("GetGroupStatisticsGroup"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceDbGroupStatisticsGroup();
        }

        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            // Only rows with a NULL PremadeStatus are read, so any row that has a PremadeStatus
            // value is not migrated.
            const string selectStatement = @"
            SELECT 
                Name,
                GroupIds,
                FilterKeys,
                FilterExcludedKeys,
                Timespans,
                Description,
                Colors,
                Grouping,
                SortOrder,
                HideAllFilters,
                DayFirst,
                PremadeStatus,
                HighlightWhatsHappening,
                Backwards
            FROM 
                _Statistics 
            WHERE 
                PremadeStatus is NULL";

            using (this.logger.AddToNdc("GetStatistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceDbStatistics();
        }

        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            // Rows with any PremadeFolder value are skipped, the same way GetStatistics skips rows
            // with a PremadeStatus.
            const string selectStatement = @"
            SELECT 
                Name,
                PremadeFolder,
                Statistics 
            FROM 
                _statisticsGroup 
            WHERE 
                PremadeFolder is NULL ";

            using (this.logger.AddToNdc("GetStatisticsGroups"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceDbStatisticsGroup();
        }

        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            // The rows are sorted by ID even though ID is not among the selected columns, so
            // timesheets come back in ID order without their ID.
            const string selectStatement = @"
            SELECT [Key], Parameters, LastAccess, LegacyIsStarredData, IsStarred, MiscSettings, QuickSearchesBrowserPageSettings, SummaryBrowserPageSettings, TimesheetsTabIndex, IsActive, LockGroupsAndTags
            FROM TimeSheet 
            ORDER BY ID";

            using (this.logger.AddToNdc("GetTimesheets"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceTimeSheet();
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            // All rows are read with no filter or ORDER BY. LastUsedTime is passed through, and no
            // sorting by it happens here.
            const string selectStatement = @"
            SELECT 
                GroupKey,
                TagKeys,
                LegacyTagNames,
                Colors,
                LastUsedTime
            FROM 
                TagShortcut ";

            using (this.logger.AddToNdc("GetTagShortcuts"))
            using (var connection = this.OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(selectStatement))
                while (reader.Read())
                    yield return reader.AsSourceTagShortcut();
        }

        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (this.logger.AddToNdc("GetPinnedTags"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string selectStatement = @"
                SELECT [Value] FROM TagBrowserStates WHERE [Key] = 'PinnedTags'";

                var value = connection.ExecuteScalar<string>(selectStatement);
                // The stored JSON is deserialized as a SourcePinnedTagsDocument, and ToStatistics
                // turns it into the returned array. Null is returned, not an empty array, when the
                // query yields null.
                return value == null
                    ? null
                    : JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(value, JsonSettingsProvider.GetSettings()).ToStatistics();
            }
        }

        /// <summary>
        /// Reads one JSON value from ApplicationState, keyed by name. GetLastStopwatchTag and
        /// GetLastTimerDurations follow the same pattern with different keys and result types.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (this.logger.AddToNdc("GetLastActiveTagController"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                const string selectStatement = @"
                SELECT [Value] FROM ApplicationState WHERE [Key] = 'LastActiveTagController'";

                // This is one scalar for a fixed key; if several rows had that key, ExecuteScalar
                // would take only the first value it returns.
                var value = connection.ExecuteScalar<string>(selectStatement);
                return value == null
                    ? null
                    : JsonConvert.DeserializeObject<SourceLastActiveTagController>(
                        value, JsonSettingsProvider.GetSettings());
            }
        }

        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (this.logger.AddToNdc("GetLastStopwatchTag"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A null result skips deserialization and returns null, as in the other
                // ApplicationState lookups.
                const string selectStatement = @"
                SELECT [Value] FROM ApplicationState WHERE [Key] = 'LastStopwatchTag'";

                var value = connection.ExecuteScalar<string>(selectStatement);
                return value == null
                    ? null
                    : JsonConvert.DeserializeObject<SourceLastStopwatchTag>(value, JsonSettingsProvider.GetSettings());
            }
        }

        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (this.logger.AddToNdc("GetLastTimerDurations"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // This is the last key-value read in the class, and it uses the same JSON settings
                // as the others, so all ApplicationState values deserialize the same way.
                const string getLastTimerDurationsStatement = @"
                SELECT [Value] FROM ApplicationState WHERE [Key] = 'LastTimerDurations'";

                var value = connection.ExecuteScalar<string>(getLastTimerDurationsStatement);
                return value == null ? null : JsonConvert.DeserializeObject<SourceLastTimerDurations>(value, JsonSettingsProvider.GetSettings());
            }
        }
    }
}
