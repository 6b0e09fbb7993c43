/*
 * Describes one statistics group and its list of statistics as an immutable object. The short
 * constructor builds a new group, and the JSON constructor rebuilds a stored one. Update and
 * SetMetadata never change the instance but return a copy. Update swaps the content and keeps the
 * stored metadata, while SetMetadata keeps the content and swaps the metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        /// <summary>
        /// Zero means the group has not been stored yet; StatisticsDatabase.SaveAsync uses this to
        /// choose between create and update.
        /// </summary>
        private readonly int statisticsGroupId;

        private readonly string name;

        /// <summary>
        /// Display order of the statistics
        /// </summary>
        private readonly int displayOrder;

        private readonly int statisticsGroupType;

        private readonly int? chartType;

        private readonly int? groupBy;

        /// <summary>
        /// Comes from the database and is not serialized into the document; it stays null until a
        /// save sets it through SetMetadata.
        /// </summary>
        private readonly string timestamp;

        private readonly DateTime updatedUtcTime;

        private readonly IReadOnlyList<StatisticsDto> statistics;

        [JsonConstructor]
        public StatisticsGroupDto(int statisticsGroupId, string name,
            int statisticsGroupType, int displayOrder,
            int? chartType, int? groupBy, string timestamp,
            DateTime updatedUtcTime, IReadOnlyList<StatisticsDto> statistics)
        {
            this.statisticsGroupId = statisticsGroupId;
            this.name = name;
            this.statisticsGroupType = statisticsGroupType;
            this.displayOrder = displayOrder;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.timestamp = timestamp;
            this.updatedUtcTime = updatedUtcTime;
            this.statistics = statistics;
        }

        /// <summary>
        /// Leaves statisticsGroupId at 0, timestamp null and updatedUtcTime at DateTime.MinValue,
        /// so saving such a group creates a new document.
        /// </summary>
        public StatisticsGroupDto(string name, int statisticsGroupType, int displayOrder, int? chartType, int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            this.name = name;
            this.statisticsGroupType = statisticsGroupType;
            this.displayOrder = displayOrder;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.statistics = statistics;
        }

        public int StatisticsGroupId => this.statisticsGroupId;

        public string Name => this.name;

        public int DisplayOrder => this.displayOrder;

        public int StatisticsGroupType => this.statisticsGroupType;

        public int? ChartType => this.chartType;

        public int? GroupBy => this.groupBy;

        public string Timestamp => this.timestamp;

        public DateTime UpdatedUtcTime => this.updatedUtcTime;

        public IReadOnlyList<StatisticsDto> Statistics => this.statistics;

        //Update

        public StatisticsGroupDto Update(string name,
            int statisticsGroupType, int displayOrder,
            int? chartType, int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            // Keeping the id and timestamp makes a later SaveAsync update the same document
            // instead of creating another.
            return new StatisticsGroupDto(this.statisticsGroupId, name, statisticsGroupType, displayOrder, chartType, groupBy, this.timestamp, this.updatedUtcTime, statistics);
        }

        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
            // StatisticsDatabase calls this through its metadata callback after a create or
            // update.
            return new StatisticsGroupDto(statisticsGroupId, this.name, this.statisticsGroupType, this.displayOrder, this.chartType, this.groupBy, timestamp, updatedUtcTime, this.statistics);
        }
    }
}
