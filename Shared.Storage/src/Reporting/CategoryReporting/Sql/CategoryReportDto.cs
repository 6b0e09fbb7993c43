namespace Shared.Storage.Reporting.CategoryReporting.Sql
{
	/// <summary>
	/// Holds only the report name, used as the document id, and the concurrency timestamp.
	/// </summary>
	public class CategoryReportDto
	{
		public string ReportName { get; set; }
		public string Timestamp { get; set; }
	}
}
