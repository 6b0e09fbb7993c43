using System;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// Stored form of a report. The document key joins the report name and the timeline publish
	/// key, e.g. "ActivityReport/abc"; the name holds no '/'.
	/// </summary>
	public class ReportDto
	{
		public int ReportId { get; set; }
		public string ReportName { get; set; }
		public string TimelineKey { get; set; }
		public string TimelinePublishKey { get; set; }
		public string SubscriptionKey { get; set; }
		public string SubscriptionPosition { get; set; }
		public DateTime UpdatedUtcTime { get; set; }
		public string Timestamp { get; set; }
		public bool MarkedForDeletion { get; set; }

		public static string GetComputedKey(string reportName, string timelinePublishKey)
		{
			return reportName + "/" + timelinePublishKey;
		}

		public static string GetReportNameFromComputedKey(string computedKey)
		{
			return computedKey.Substring(0, computedKey.IndexOf('/'));
		}

		public static string GetTtimelinePublishKeyFromComputedKey(string computedKey)
		{
			return computedKey.Substring(computedKey.IndexOf('/') + 1);
		}
	}
}
