/*
 * Builds the SQL text the category report database runs against two tables whose definitions
 * CategoryReportTables derives from a prefix. The @parameter names in each statement must match
 * the names the caller supplies, and the order of the select columns fixes the positions the
 * caller reads.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.CategoryReporting.Sql
{
	public class SqlCategoryReportDatabaseProvider : ISqlCategoryReportDatabaseProvider
	{
		public DbTable CategoryTable { get; }
		public DbTable CategoryGroupTable { get; }

		public SqlCategoryReportDatabaseProvider(string tablePrefix)
		{
			CategoryTable      = CategoryReportTables.CategoryTable(tablePrefix);
			CategoryGroupTable = CategoryReportTables.CategoryGroupTable(tablePrefix);
		}


		public string GetAllCategoriesSql()
		{
			return $@"select CategoryId, Name, UpdatedUtcTime, Timestamp, Other from {CategoryTable.Name} ";
		}

		public string GetAllCategoryGroupsSql()
		{
			return $@"select CategoryGroupId, ReportGroupType, GroupKeyHash, SchemaName, GroupKey, CategoryId, UpdatedUtcTime, Timestamp, Other from {CategoryGroupTable.Name}";
		}

		public string UpdateCategorySql()
		{
			return $@"update {CategoryTable.Name} set Name = @Name, UpdatedUtcTime = @UpdatedUtcTime, Timestamp = @Timestamp, Other = @Other where CategoryId = @CategoryId";
		}

		public string UpdateCategoryGroupSql()
		{
			return $@"update {CategoryGroupTable.Name} set ReportGroupType = @ReportGroupType, GroupKeyHash = @GroupKeyHash, SchemaName = @SchemaName, GroupKey = @GroupKey, CategoryId = @CategoryId, UpdatedUtcTime = @UpdatedUtcTime, Timestamp = @Timestamp, Other = @Other where CategoryGroupId = @CategoryGroupId";
		}

		public string DeleteCategoriesSql(IEnumerable<string> categoryIdParameters)
		{
			return $@"delete from {CategoryTable.Name} where CategoryId in ({string.Join(", ", categoryIdParameters.Select(p => "@" + p))})";
		}

		public string DeleteCategoryGroupsSql(IEnumerable<string> categoryGroupIdParameters)
		{
			return $@"delete from {CategoryGroupTable.Name} where CategoryGroupId in ({string.Join(", ", categoryGroupIdParameters.Select(p => "@" + p))})";
		}

		/// <summary>
		/// Deletes every row with no filter; DeleteReportAsync runs this and the group-table
		/// version when the whole report is removed.
		/// </summary>
		public string DeleteAllCategoriesSql()
		{
			return $@"delete from {CategoryTable.Name}";
		}

		public string DeleteAllCategoryGroupsSql()
		{
			return $@"delete from {CategoryGroupTable.Name}";
		}
	}
}
