/*
 * Holds one immutable statistic inside a statistics group. Two shapes share the class.
 * CreateGroupStatisticsDto fills the key, group keys, folder key list, operator and visibility,
 * while CreateTopStatisticsDto fills the top count, top type and a single folder key. The fields
 * of the other shape stay null, so readers must check which set is present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        private readonly string key;

        private readonly string name;

        private readonly int color;

        private readonly string schemaName;

        private readonly string statisticsType;

        private readonly int? topCount;

        private readonly int? topType;

        private readonly IReadOnlyList<StatisticsGroupKeyDto> groupKeys;

        private readonly IReadOnlyList<string> folderKeys;

        private readonly string folderKey;

        private readonly string @operator;

        private readonly bool? isVisible;

        /// <summary>
        /// Json.NET calls this constructor when reading stored JSON, matching parameters to
        /// properties by name; every argument is stored as given, with no null checks.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(string key, string name, int color, string schemaName, string statisticsType, int? topCount,
            int? topType, StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string folderKey,
            string @operator, bool? isVisible)
        {
            this.key = key;
            this.name = name;
            this.color = color;
            this.schemaName = schemaName;
            this.statisticsType = statisticsType;
            this.topCount = topCount;
            this.topType = topType;
            // The arrays are kept by reference, so changing the caller's array afterwards also
            // changes what GroupKeys and FolderKeys return.
            this.groupKeys = groupKeys;
            this.folderKeys = folderKeys;
            this.folderKey = folderKey;
            this.@operator = @operator;
            this.isVisible = isVisible;
        }

        public string Key => this.key;

        public string Name => this.name;

        public int Color => this.color;

        public string SchemaName => this.schemaName;

        public string StatisticsType => this.statisticsType;

        public int? TopCount => this.topCount;

        public int? TopType => this.topType;

        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys => this.groupKeys;

        public IReadOnlyList<string> FolderKeys => this.folderKeys;

        public string FolderKey => this.folderKey;

        public string Operator => this.@operator;

        public bool? IsVisible => this.isVisible;

        /// <summary>
        /// TopCount, TopType and FolderKey are null here, and the non-nullable isVisible means
        /// IsVisible always has a value.
        /// </summary>
        public static StatisticsDto CreateGroupStatisticsDto(string key, string name, int color, string schemaName,
            string statisticsType, StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string @operator,
            bool isVisible)
        {
            StatisticsDto dto = new StatisticsDto(key, name, color, schemaName, statisticsType, null, null, groupKeys,
                folderKeys, null, @operator, isVisible);
            return dto;
        }

        /// <summary>
        /// Key, GroupKeys, FolderKeys, Operator and IsVisible are null, so a top statistic carries
        /// no key of its own.
        /// </summary>
        public static StatisticsDto CreateTopStatisticsDto(string name, int color, string schemaName,
            string statisticsType, int topCount, int topType, string folderKey)
        {
            StatisticsDto dto = new StatisticsDto(null, name, color, schemaName, statisticsType, topCount, topType,
                null, null, folderKey, null, null);
            return dto;
        }
    }
}
