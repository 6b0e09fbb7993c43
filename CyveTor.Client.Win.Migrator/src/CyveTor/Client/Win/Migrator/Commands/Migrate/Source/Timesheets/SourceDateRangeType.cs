
/*
 * Fifteen date-range presets valued 0 to 14 in declaration order; the default is Today.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
	public enum SourceDateRangeType
	{
		Today,
		Week,
		Month,
		Year,
		WeekToDate,
		MonthToDate,
		YearToDate,
		PreviousWeek,
		PreviousMonth,
		PreviousYear,
		Last7Days,
		Last30Days,
		LastYear,
		Custom,
		MaxRange,
	}
}
