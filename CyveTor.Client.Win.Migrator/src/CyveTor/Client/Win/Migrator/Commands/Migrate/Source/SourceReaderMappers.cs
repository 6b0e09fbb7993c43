using System;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Turns the current row of a reader query into its source entity, by the column names the query selects.
    /// </summary>
    internal static class SourceReaderMappers
    {
        /// <summary>
        /// Separators may be mixed, and empty pieces are dropped, so "1, 2;3" gives 1, 2 and 3.
        /// </summary>
        private static readonly char[] IdSeparators = { ',', ';', ' ' };

        public static SourceTimeline AsSourceTimeline(this SqlCeDataReader reader)
        {
            // From the row, only Id and Name go to the constructor; its other arguments are passed
            // as null or 0, and the rest of the columns are set through the initializer.
            return new SourceTimeline(reader.Value<int>("Id"), null, reader.Value<string>("Name"), 0, null, null, null, 0, null)
            {
                TimelineKey = reader.Value<string>("TimelineKey"),
                Description = reader.Value<string>("Description"),
                Premade = reader.Value<bool>("Premade"),
                Intervals = reader.Value<string>("Intervals"),
                UseRecordingTags = reader.Value<bool>("UseRecordingTags"),
                ReadOnly = reader.Value<bool>("ReadOnly"),
                Active = reader.Value<bool>("Active"),
                HideFully = reader.Value<bool>("HideFully"),
                RecentSearches = reader.Value<string>("RecentSearches"),
                FlatFolderExpanded = reader.Value<bool>("FlatFolderExpanded"),
                CategoryFieldName = reader.Value<string>("CategoryFieldName"),
                CategoryValue = reader.Value<string>("CategoryValue"),
                WeekStart = reader.Value<int>("WeekStart"),
                PauseWhenScreenLocked = reader.Value<bool>("PauseWhenScreenLocked"),
                KeepDataForWeeks = reader.Value<int>("KeepDataForWeeks"),
                IsDefaultTimeline = reader.Value<bool>("IsDefaultTimeline"),
                CcId = reader.Value<string>("CcId"),
                IsTagUserTimeline = reader.Value<bool>("IsTagUserTimeline"),
                IsTagUserStatisticsTimeline = reader.Value<bool>("IsTagUserStatisticsTimeline"),
                WritebackTagStatisticsType = reader.Value<int>("WritebackTagStatisticsType"),
                WritebackTagStatisticsList = reader.Value<string>("WritebackTagStatisticsList"),
                WritebackEventsFolderNames = reader.Value<string>("WritebackEventsFolderNames"),
                LastModifiedAt = reader.Value<DateTime?>("LastModifiedAt"),
                LastModifiedComputerName = reader.Value<string>("LastModifiedComputerName"),
                InitialSearchString = reader.Value<string>("InitialSearchString"),
                InitialSearchIsValid = reader.Value<bool>("InitialSearchIsValid"),
                BonsaiBlobStoreCleanedRevisionLimit = reader.Value<long>("BonsaiBlobStoreCleanedRevisionLimit"),
                SyncDatabase = reader.Value<string>("SyncDatabase"),
                SyncMode = reader.Value<int>("SyncMode"),
            };
        }

        public static SourceFolder AsSourceFolder(this SqlCeDataReader reader)
        {
            // The constructor's third argument is 0 and is not read from a column.
            return new SourceFolder(reader.Value<int>("Id"), reader.Value<string>("Name"), 0, reader.Value<string>("FolderKey"))
            {
                TimelineId = reader.Value<int>("TimelineId"),
                ParentFolderKey = reader.Value<string>("ParentFolderKey"),
                GroupListFlag = reader.Value<int>("GroupListFlag"),
                GroupIds = ParseIds(reader.Value<string>("GroupIds")),
                GroupListIds = ParseIds(reader.Value<string>("GroupListIds")),
            };
        }

        /// <summary>
        /// One group per row; the row's aspect tag key is the group's only tag key (see MergeAspects).
        /// </summary>
        public static SourceGroup AsSourceGroup(this SqlCeDataReader reader)
        {
            var colors = reader.Value<string>("Colors");
            // The TagKeys column holds one key per row and is not split; a NULL gives an empty
            // array, so MergeAspects can always concatenate.
            var tagKey = reader.Value<string>("TagKeys");
            // The colour is the first number in Colors. A missing or non-numeric entry gives 0.
            return new SourceGroup(reader.Value<int>("Id"), reader.Value<string>("Name"), ParseColor(colors), null, null, null, null, reader.Value<string>("Key"), false, false)
            {
                Description = reader.Value<string>("Description"),
                TagKeys = tagKey == null ? new string[0] : new[] { tagKey },
                LegacyTagNames = reader.Value<string>("LegacyTagNames"),
                Colors = colors,
            };
        }

        /// <summary>
        /// The same group read again for its next aspect row: its tag key joins the group's tag keys.
        /// </summary>
        public static void MergeAspects(this SourceGroup group, SourceGroup sameGroup)
        {
            // Earlier rows' keys come first, and duplicate keys are kept.
            group.TagKeys = group.TagKeys.Concat(sameGroup.TagKeys).ToArray();
        }

        public static SourceGroupList AsSourceGroupList(this SqlCeDataReader reader)
        {
            return new SourceGroupList(reader.Value<int>("Id"), false, null, ParseIds(reader.Value<string>("GroupIds")))
            {
                TimelineId = reader.Value<int>("TimelineId"),
                SyncId = reader.Value<string>("SyncId"),
            };
        }

        /// <summary>
        /// Start and end are local times with their zone offsets in minutes; an activity without an end
        /// ends at the maximum date.
        /// </summary>
        public static SourceActivity AsSourceActivity(this SqlCeDataReader reader)
        {
            // The offset column is in minutes, so 60 gives +01:00. An offset beyond ±840 minutes
            // (14 hours) makes the constructor throw.
            var start = new DateTimeOffset(reader.Value<DateTime>("StartTime"), TimeSpan.FromMinutes(reader.Value<int>("StartTimeZoneOffset")));
            var rawEnd = reader.Value<DateTime?>("RawEndTime");
            // An activity with no end gets the maximum date with a zero offset; its
            // EndTimeZoneOffset column is not read in that case.
            var end = new DateTimeOffset(rawEnd ?? MigrateConfiguration.MaximumDateTime, TimeSpan.FromMinutes(rawEnd == null ? 0 : reader.Value<int>("EndTimeZoneOffset")));
            // GroupListId is nullable, so an activity can have no group list.
            return new SourceActivity(reader.Value<int>("Id"), null, null, reader.Value<int?>("GroupListId"), start, end, null)
            {
                TimelineId = reader.Value<int>("TimelineId"),
                ModificationIndex = reader.Value<long>("ModificationIndex"),
                GroupIds = ParseIds(reader.Value<string>("GroupIds")),
                GroupListIds = ParseIds(reader.Value<string>("GroupListIds")),
            };
        }

        public static SourceDbGroupStatistics AsSourceDbGroupStatistics(this SqlCeDataReader reader)
        {
            return new SourceDbGroupStatistics
            {
                TagKey = reader.Value<string>("TagKey"),
                Colors = reader.Value<string>("Colors"),
                Tag1 = reader.Value<string>("Tag1"),
                Tag2 = reader.Value<string>("Tag2"),
                Tag3 = reader.Value<string>("Tag3"),
            };
        }

        public static SourceDbTopStatistics AsSourceDbTopStatistics(this SqlCeDataReader reader)
        {
            return new SourceDbTopStatistics
            {
                TagKey = reader.Value<string>("TagKey"),
                Colors = reader.Value<string>("Colors"),
                Tag1 = reader.Value<string>("Tag1"),
                Tag2 = reader.Value<string>("Tag2"),
                Tag3 = reader.Value<string>("Tag3"),
            };
        }

        public static SourceDbGroupStatisticsGroup AsSourceDbGroupStatisticsGroup(this SqlCeDataReader reader)
        {
            return new SourceDbGroupStatisticsGroup
            {
                GroupKey = reader.Value<string>("GroupKey"),
                ParentGroupKey = reader.Value<string>("ParentGroupKey"),
                TreeLevel = reader.Value<int>("TreeLevel"),
            };
        }

        public static SourceDbStatistics AsSourceDbStatistics(this SqlCeDataReader reader)
        {
            return new SourceDbStatistics
            {
                Name = reader.Value<string>("Name"),
                GroupIds = reader.Value<string>("GroupIds"),
                FilterKeys = reader.Value<string>("FilterKeys"),
                FilterExcludedKeys = reader.Value<string>("FilterExcludedKeys"),
                Timespans = reader.Value<string>("Timespans"),
                Description = reader.Value<string>("Description"),
                Colors = reader.Value<string>("Colors"),
                Grouping = reader.Value<int>("Grouping"),
                SortOrder = reader.Value<int>("SortOrder"),
                HideAllFilters = reader.Value<bool>("HideAllFilters"),
                DayFirst = reader.Value<bool>("DayFirst"),
                PremadeStatus = reader.Value<int?>("PremadeStatus"),
                HighlightWhatsHappening = reader.Value<bool>("HighlightWhatsHappening"),
                Backwards = reader.Value<bool>("Backwards"),
            };
        }

        public static SourceDbStatisticsGroup AsSourceDbStatisticsGroup(this SqlCeDataReader reader)
        {
            return new SourceDbStatisticsGroup
            {
                Name = reader.Value<string>("Name"),
                PremadeFolder = reader.Value<string>("PremadeFolder"),
                Statistics = reader.Value<string>("Statistics"),
            };
        }

        /// <summary>
        /// The view settings come from the Parameters document; the row's columns are set over them,
        /// and a timesheet whose document names none is named by its key.
        /// </summary>
        public static SourceTimeSheet AsSourceTimeSheet(this SqlCeDataReader reader)
        {
            var parameters = reader.Value<string>("Parameters");
            // A NULL Parameters column and the JSON text "null" both yield an empty timesheet,
            // which the row's columns then fill.
            var timeSheet = (parameters == null ? null : JsonConvert.DeserializeObject<SourceTimeSheet>(parameters, JsonSettingsProvider.GetSettings())) ?? new SourceTimeSheet();
            timeSheet.Key = reader.Value<string>("Key");
            // The raw JSON is kept alongside the settings deserialized from it.
            timeSheet.Parameters = parameters;
            timeSheet.LastAccess = reader.Value<DateTime?>("LastAccess");
            timeSheet.LegacyIsStarredData = reader.Value<string>("LegacyIsStarredData");
            timeSheet.IsStarred = reader.Value<bool>("IsStarred");
            timeSheet.MiscSettings = reader.Value<string>("MiscSettings");
            timeSheet.QuickSearchesBrowserPageSettings = reader.Value<string>("QuickSearchesBrowserPageSettings");
            timeSheet.SummaryBrowserPageSettings = reader.Value<string>("SummaryBrowserPageSettings");
            timeSheet.TimesheetsTabIndex = reader.Value<int>("TimesheetsTabIndex");
            timeSheet.IsActive = reader.Value<bool>("IsActive");
            timeSheet.LockGroupsAndTags = reader.Value<bool>("LockGroupsAndTags");
            // This must run after Key is set, otherwise a nameless timesheet would stay nameless.
            timeSheet.Name = timeSheet.Name ?? timeSheet.Key;
            // A timesheet saved without these parts shows every timeline, no date formula and the
            // default data selection.
            timeSheet.TimelinesViewSave = timeSheet.TimelinesViewSave ?? new SourceTimelineSelectViewSave { IncludeAllTimelines = true };
            // Each parent is defaulted before its child, so these lines never dereference null.
            timeSheet.TimelinesViewSave.Timelines = timeSheet.TimelinesViewSave.Timelines ?? new string[0];
            timeSheet.FormulaViewSave = timeSheet.FormulaViewSave ?? new SourceFormulaViewSave();
            timeSheet.FormulaViewSave.SelectedDateFormula = timeSheet.FormulaViewSave.SelectedDateFormula ?? new string[0];
            timeSheet.DataSelection = timeSheet.DataSelection ?? new SourceDataSelection();
            return timeSheet;
        }

        /// <summary>
        /// GroupKey holds the shortcut's key character and TagKeys its tags.
        /// </summary>
        public static SourceTagShortcut AsSourceTagShortcut(this SqlCeDataReader reader)
        {
            var groupKey = reader.Value<string>("GroupKey");
            return new SourceTagShortcut
            {
                GroupKey = groupKey,
                Key = string.IsNullOrEmpty(groupKey) ? default(char) : groupKey[0],
                Tags = SplitList(reader.Value<string>("TagKeys")),
                LegacyTagNames = reader.Value<string>("LegacyTagNames"),
                Colors = reader.Value<string>("Colors"),
                LastUsedTime = reader.Value<DateTime?>("LastUsedTime"),
            };
        }

        private static T Value<T>(this SqlCeDataReader reader, string column)
        {
            // The query must select this column; every mapper reads its columns by name.
            var value = reader[column];
            // A NULL gives default(T): 0, false or null. For non-nullable T, a NULL is therefore
            // indistinguishable from a stored default.
            if (value is DBNull)
                return default(T);
            // For int?, the conversion target is int, because Convert.ChangeType cannot convert to
            // a Nullable type.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // A value already of the target type is used as is. Others are converted with the
            // invariant culture, and a value that cannot be converted throws.
            return (T)(type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        private static string[] SplitList(string text)
        {
            // A null list gives an empty array, never null.
            return text == null ? new string[0] : text.Split(IdSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int[] ParseIds(string text)
        {
            // Every piece must be a whole number: "1,x" throws FormatException.
            return SplitList(text).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        private static int ParseColor(string colors)
        {
            int color;
            // Only the first entry counts: "255;16711680" gives 255, while null, empty or
            // non-numeric text gives 0.
            return int.TryParse(SplitList(colors).FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out color) ? color : 0;
        }
    }
}
