using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Databases;
using Shared.Storage.Reporting.Sql;

namespace Shared.Storage.Sqlite.Reporting
{
    /// <summary>
    /// The SQL of the entity report tables ({prefix}Timeline, Folder, Group, GroupList,
    /// GroupListItem) for SQLite.
    /// </summary>
    public class SqliteEntityReportDatabaseProvider : ISqlEntityReportDatabaseProvider
    {
        /// <summary>
        /// These column lists serve both the table definitions and the selects. Their order is the
        /// order of values in rows read back. In each table they follow ReportId.
        /// </summary>
        private const string FolderColumns = "FolderId, Key, Name, Color, SourceId, CurrentChangeSequence, CurrentChangeRandomValue, Other";
        private const string GroupColumns = "GroupId, ReportGroupType, KeyHash, Key, Name, Color, SkipColor, Icon16, Icon32, FolderId, GroupType, IsBillable, CommonId, SourceId, CurrentChangeSequence, CurrentChangeRandomValue, Other";
        private const string GroupListColumns = "GroupListId, ReportGroupType, KeyHash, Key, Name, Color, IsBillable, CommonId, SourceId, CurrentChangeSequence, CurrentChangeRandomValue, Other";
        private const string TimelineColumns = "TimelineKey, PublishKey, Name, SchemaName, SchemaVersion, BaseSchemaName, BaseSchemaVersion, OwnerId, EnvironmentId, Other";

        public DbTable TimelineTable { get; }
        public DbTable FolderTable { get; }
        public DbTable GroupTable { get; }
        public DbTable GroupListTable { get; }
        public DbTable GroupListItemTable { get; }

        /// <summary>
        /// ReportId is always the first column of every table, so rows inserted through these
        /// DbTables must start with the report id.
        /// </summary>
        public SqliteEntityReportDatabaseProvider(string tablePrefix)
        {
            TimelineTable = CreateTable(tablePrefix + "Timeline", "ReportId, " + TimelineColumns);
            FolderTable = CreateTable(tablePrefix + "Folder", "ReportId, " + FolderColumns);
            GroupTable = CreateTable(tablePrefix + "Group", "ReportId, " + GroupColumns);
            GroupListTable = CreateTable(tablePrefix + "GroupList", "ReportId, " + GroupListColumns);
            GroupListItemTable = CreateTable(tablePrefix + "GroupListItem", "ReportId, GroupListId, GroupId, DisplayOrder");
        }

        /// <summary>
        /// This is the only select that returns ReportId, because it lists the timelines of all
        /// reports.
        /// </summary>
        public string GetTimelinesSql() => $"select ReportId, {TimelineColumns} from [{TimelineTable.Name}]";

        public string GetTimelineSql() => $"select {TimelineColumns} from [{TimelineTable.Name}] where ReportId = @ReportId";

        /// <summary>
        /// Each list that is not null narrows the result with another "and ... in". A null list
        /// leaves that column unfiltered. An empty, non-null list still appends "in ()".
        /// </summary>
        public string GetFoldersSql(IEnumerable<string> folderIdParameters) =>
            $"select {FolderColumns} from [{FolderTable.Name}] where ReportId = @ReportId" + In("FolderId", folderIdParameters);

        public string GetGroupsSql(IEnumerable<string> groupIdParameters, IEnumerable<string> keyHashParameters, IEnumerable<string> folderIdParameters) =>
            $"select {GroupColumns} from [{GroupTable.Name}] where ReportId = @ReportId" + In("GroupId", groupIdParameters) + In("KeyHash", keyHashParameters) + In("FolderId", folderIdParameters);

        public string GetGroupListsSql(IEnumerable<string> groupListIdParameters, IEnumerable<string> keyHashParameters) =>
            $"select {GroupListColumns} from [{GroupListTable.Name}] where ReportId = @ReportId" + In("GroupListId", groupListIdParameters) + In("KeyHash", keyHashParameters);

        public string GetGroupListItemsSql(IEnumerable<string> groupListIdParameters) =>
            $"select GroupListId, GroupId, DisplayOrder from [{GroupListItemTable.Name}] where ReportId = @ReportId" + In("GroupListId", groupListIdParameters);

        /// <summary>
        /// The inner select finds the lists holding any of the groups. The outer select returns
        /// every item of those lists, not only the items of the given groups.
        /// </summary>
        public string GetGroupListItemsForGroupListsContainingGroupIdsSql(IEnumerable<string> groupIdParameters) =>
            $"select GroupListId, GroupId, DisplayOrder from [{GroupListItemTable.Name}] where ReportId = @ReportId and GroupListId in " +
            $"(select GroupListId from [{GroupListItemTable.Name}] where ReportId = @ReportId" + In("GroupId", groupIdParameters) + ")";

        public string DeleteTimelineSql() => $"delete from [{TimelineTable.Name}] where ReportId = @ReportId";

        /// <summary>
        /// With a null list this deletes every folder of the report.
        /// </summary>
        public string DeleteFoldersSql(IEnumerable<string> folderIdParameters) => $"delete from [{FolderTable.Name}] where ReportId = @ReportId" + In("FolderId", folderIdParameters);

        public string DeleteGroupsSql(IEnumerable<string> groupIdParameters) => $"delete from [{GroupTable.Name}] where ReportId = @ReportId" + In("GroupId", groupIdParameters);

        public string DeleteGroupListsSql(IEnumerable<string> groupListIdParameters) => $"delete from [{GroupListTable.Name}] where ReportId = @ReportId" + In("GroupListId", groupListIdParameters);

        public string DeleteGroupListItemsSql(IEnumerable<string> groupListIdParameters) => $"delete from [{GroupListItemTable.Name}] where ReportId = @ReportId" + In("GroupListId", groupListIdParameters);

        /// <summary>
        /// One run deletes at most 1000 rows of the report, so clearing a large report takes
        /// repeated runs until a run deletes none.
        /// </summary>
        public string CollectTimelineGarbageSql() => CollectGarbageSql(TimelineTable);

        public string CollectFolderGarbageSql() => CollectGarbageSql(FolderTable);

        public string CollectGroupGarbageSql() => CollectGarbageSql(GroupTable);

        public string CollectGroupListGarbageSql() => CollectGarbageSql(GroupListTable);

        public string CollectGroupListItemGarbageSql() => CollectGarbageSql(GroupListItemTable);

        /// <summary>
        /// Deletes up to 1000 rows of @ReportId per run.
        /// </summary>
        private static string CollectGarbageSql(DbTable table) =>
            $"delete from [{table.Name}] where rowid in (select rowid from [{table.Name}] where ReportId = @ReportId limit 1000)";

        /// <summary>
        /// " and column in (@p0, @p1)" for the parameters, nothing when they are null.
        /// </summary>
        private static string In(string column, IEnumerable<string> parameters) =>
            parameters == null ? "" : $" and {column} in ({string.Join(", ", parameters.Select(p => "@" + p))})";

        /// <summary>
        /// Column names are split on commas and trimmed, and each is typed as object. For example,
        /// "ReportId, GroupListId" gives ReportId and GroupListId.
        /// </summary>
        private static DbTable CreateTable(string name, string columns) =>
            DbTable.Create(name, columns.Split(',').Select(c => DbColumn.Create<object>(c.Trim())).ToArray());
    }
}
