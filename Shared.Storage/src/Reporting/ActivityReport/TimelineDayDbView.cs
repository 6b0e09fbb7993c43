using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Reporting.ActivityReport
{
	/// <summary>
	/// One report's total seconds for one date.
	/// </summary>
	public class TimelineDayDbView
	{
		public int ReportId { get; }

		public Date Date { get; }

		public int TotalSeconds { get; }

		public TimelineDayDbView(int reportId, Date date, int totalSeconds)
		{
			ReportId = reportId;
			Date = date;
			TotalSeconds = totalSeconds;
		}
	}
}
