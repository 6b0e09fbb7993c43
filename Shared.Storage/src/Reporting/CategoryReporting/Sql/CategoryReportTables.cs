using System;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.CategoryReporting.Sql
{
	/// <summary>
	/// Both tables are built from shared column arrays. Renaming or reordering a column here needs
	/// the same change in the SQL and the row values.
	/// </summary>
	public static class CategoryReportTables
	{
		/// <summary>
		/// The order matches the row values built in CreateCategoriesAsync.
		/// </summary>
		private static readonly DbColumn[] CategoryTableColumns = {
			DbColumn.Create<int>("CategoryId"),
			DbColumn.Create<string>("Name"),
			DbColumn.Create<DateTime>("UpdatedUtcTime"),
			DbColumn.Create<string>("Timestamp"),
			DbColumn.Create<string>("Other"),
		};

		/// <summary>
		/// The order matches the row values built in CreateCategoryGroupsAsync.
		/// </summary>
		private static readonly DbColumn[] CategoryGroupTableColumns = {
			DbColumn.Create<string>("CategoryGroupId"),
			DbColumn.Create<byte>("ReportGroupType"),
			DbColumn.Create<string>("GroupKeyHash"),
			DbColumn.Create<string>("SchemaName"),
			DbColumn.Create<string>("GroupKey"),
			DbColumn.Create<int>("CategoryId"),
			DbColumn.Create<DateTime>("UpdatedUtcTime"),
			DbColumn.Create<string>("Timestamp"),
			DbColumn.Create<string>("Other"),
		};

		/// <summary>
		/// The name is the prefix plus Category, e.g. prefix Ar_ gives Ar_Category.
		/// </summary>
		public static DbTable CategoryTable(string tablePrefix)
		{
			return DbTable.Create(tablePrefix + "Category", CategoryTableColumns);
		}

		public static DbTable CategoryGroupTable(string tablePrefix)
		{
			return DbTable.Create(tablePrefix + "CategoryGroup", CategoryGroupTableColumns);
		}
	}
}
