/*
 * Immutable pair of a key and an integer report group type, held in the GroupKeys list of a
 * group-type StatisticsDto.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        private readonly string key;

        private readonly int reportGroupType;

        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            this.key = key;
            this.reportGroupType = reportGroupType;
        }

        public string Key => this.key;

        public int ReportGroupType => this.reportGroupType;
    }
}
