namespace Shared.Storage.Reporting.ReportQueries
{
	public interface IHourOfDayQuery
	{
		/// <summary>
		/// Null for all hours.
		/// </summary>
		int[] HoursOfDay { get; }
	}
}
