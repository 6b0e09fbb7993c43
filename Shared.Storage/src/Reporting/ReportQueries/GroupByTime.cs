namespace Shared.Storage.Reporting.ReportQueries
{
	/// <summary>
	/// The period report times are summed by.
	/// </summary>
	public enum GroupByTime
	{
		Day,
		Week,
		Month,
		Year,
	}
}
