namespace Shared.Storage.Reporting.CategoryReporting
{
	/// <summary>
	/// One save of the category report; Timestamp is the report's current version, null for a new
	/// report.
	/// </summary>
	public class CategoryReportUpdate
	{
		public RandomSequence Timestamp { get; }
		public ReportCategory[] CreateCategories { get; }
		public ReportCategory[] UpdateCategories { get; }
		/// <summary>
		/// Categories are deleted by their int CategoryId, category groups by their string
		/// CategoryGroupId.
		/// </summary>
		public int[] DeleteCategories { get; }
		public ReportCategoryGroup[] CreateCategoryGroups { get; }
		public ReportCategoryGroup[] UpdateCategoryGroups { get; }
		public string[] DeleteCategoryGroups { get; }

		/// <summary>
		/// The arrays are kept as given, not copied, so changing them afterwards changes this
		/// update.
		/// </summary>
		public CategoryReportUpdate(RandomSequence timestamp, ReportCategory[] createCategories, ReportCategory[] updateCategories, int[] deleteCategories,
			ReportCategoryGroup[] createCategoryGroups, ReportCategoryGroup[] updateCategoryGroups, string[] deleteCategoryGroups)
		{
			Timestamp = timestamp;
			CreateCategories = createCategories;
			UpdateCategories = updateCategories;
			DeleteCategories = deleteCategories;
			CreateCategoryGroups = createCategoryGroups;
			UpdateCategoryGroups = updateCategoryGroups;
			DeleteCategoryGroups = deleteCategoryGroups;
		}
	}
}
