namespace Shared.Storage.Reporting.ReportQueries
{
	public enum TagLabelFilterType
	{
	}
}
