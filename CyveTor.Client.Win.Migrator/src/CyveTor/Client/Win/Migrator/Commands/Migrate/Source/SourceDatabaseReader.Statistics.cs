using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The report readers the statistics migration calls, over the old schema: _statisticsGroup rows
    /// name their reports in [Statistics] (comma-separated names), _Statistics rows name their groups
    /// in GroupIds. The old schema has no ids for either, so both are numbered in source order, from 1.
    /// It keeps no per-report top lists or timelines.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceStatisticsGroup> ReadStatisticsGroups(CancellationToken cancellationToken)
        {
            return GetStatisticsGroups(cancellationToken).Select((x, i) => new SourceStatisticsGroup { Id = i + 1, Name = x.Name, Description = i });
        }

        public IEnumerable<SourceStatistics> ReadStatistics(CancellationToken cancellationToken)
        {
            var groups = GetStatisticsGroups(cancellationToken).ToArray();
            return GetStatistics(cancellationToken).Select((x, i) => new SourceStatistics
            {
                Id = i + 1,
                StatisticsGroupId = 1 + System.Array.FindIndex(groups, g => SplitList(g.Statistics).Contains(x.Name)),
                Name = x.Name,
                Title = x.Grouping.ToString(CultureInfo.InvariantCulture),
                Settings = !x.HideAllFilters,
            });
        }

        public IEnumerable<SourceStatisticsTop> ReadStatisticsTop(CancellationToken cancellationToken)
        {
            return Enumerable.Empty<SourceStatisticsTop>();
        }

        public IEnumerable<SourceGroupedStatistics> ReadGroupedStatistics(CancellationToken cancellationToken)
        {
            return GetStatistics(cancellationToken)
                .Select((x, i) => new { Statistics = x, Id = i + 1 })
                .Where(x => SplitList(x.Statistics.GroupIds).Any())
                .Select(x => new SourceGroupedStatistics { StatisticsId = x.Id, GroupBy = x.Statistics.Grouping.ToString(CultureInfo.InvariantCulture) });
        }

        public IEnumerable<SourceGroupedStatisticsGroup> ReadGroupedStatisticsGroups(CancellationToken cancellationToken)
        {
            return GetStatistics(cancellationToken)
                .SelectMany((x, i) => SplitList(x.GroupIds).Select(id => new SourceGroupedStatisticsGroup { StatisticsId = i + 1, GroupId = int.Parse(id, CultureInfo.InvariantCulture) }));
        }

        private static string[] SplitList(string list)
        {
            return (list ?? string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
        }
    }
}
