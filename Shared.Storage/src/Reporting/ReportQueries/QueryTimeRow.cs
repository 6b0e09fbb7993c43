using System;

namespace Shared.Storage.Reporting.ReportQueries
{
	/// <summary>
	/// Seconds of one common group, with the value it is grouped by.
	/// </summary>
	public class QueryTimeRow
	{
		public int CommonId { get; }

		public int TotalSeconds { get; }

		public string TimelinePublishKey { get; }

		public int? HourOfDay { get; }

		public DateTime? Date { get; }

		public QueryTimeRow(int commonId, int totalSeconds, string timelinePublishKey = null, int? hourOfDay = null, DateTime? date = null)
		{
			CommonId = commonId;
			TotalSeconds = totalSeconds;
			TimelinePublishKey = timelinePublishKey;
			HourOfDay = hourOfDay;
			Date = date;
		}
	}
}
