/*
 * Holds tag labels with a filter type; the single-label constructor wraps its label in a
 * one-element array.
 */
namespace Shared.Storage.Reporting.ReportQueries
{
	public class TagLabelFilter
	{
		public string[] Labels { get; set; }
		public TagLabelFilterType FilterType { get; set; }

		public TagLabelFilter(string label, TagLabelFilterType filterType)
		{
			Labels = new [] { label };
			FilterType = filterType;
		}

		public TagLabelFilter(string[] labels, TagLabelFilterType filterType)
		{
			Labels = labels;
			FilterType = filterType;
		}
	}
}
