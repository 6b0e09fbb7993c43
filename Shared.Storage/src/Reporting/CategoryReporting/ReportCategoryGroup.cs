using System;
using System.Collections.Generic;

namespace Shared.Storage.Reporting.CategoryReporting
{
	public class ReportCategoryGroup
	{
		public string CategoryGroupId { get; set; }
		public byte ReportGroupType { get; set; }
		/// <summary>
		/// Stored in the table's GroupKeyHash column, and Key in GroupKey, so these names differ
		/// from the columns.
		/// </summary>
		public string KeyHash { get; set; }
		public string SchemaName { get; set; }
		public string Key { get; set; }
		public int CategoryId { get; set; }
		public DateTime UpdatedUtcTime { get; set; }
		public RandomSequence Timestamp { get; set; }
		public Dictionary<string, string> Other { get; set; }
	}
}
