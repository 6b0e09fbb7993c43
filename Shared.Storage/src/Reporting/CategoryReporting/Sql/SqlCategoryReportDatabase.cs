/*
 * Stores a category report in SQL as one timestamped report document plus two plain tables of
 * categories and category groups, whose SQL text and table definitions come from the provider.
 * Every write runs in a transaction that first creates or updates the report document, so that
 * document's timestamp stands for the whole report, and the category and group changes are
 * committed together with it. Reads open a plain connection and map result columns by position, so
 * the provider's select lists and the mappings here must keep the same column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Profiling;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Reporting.CategoryReporting.Sql
{
	/// <summary>
	/// Category report database which is based on sql, where only values are defined in sql.
	/// </summary>
	public class SqlCategoryReportDatabase : ICategoryReportDatabase
	{
		/// <summary>
		/// Id of the single report document; every read, update and delete of the document uses it.
		/// </summary>
		private readonly string _publicReportName;

		private readonly ISqlCategoryReportDatabaseProvider _databaseProvider;
		private readonly SqlDocumentDatabase _documentDatabase;
		private readonly ISqlDatabase _database;


		public SqlCategoryReportDatabase(string reportName, ISqlDatabase database, ISqlCategoryReportDatabaseProvider categoryReportDatabaseProvider, SqlDocumentDatabase documentDatabase)
		{
			// The document id is the public form of the report name, not the name passed in.
			_publicReportName = ReportNames.GetPublicName(reportName);
			_databaseProvider = categoryReportDatabaseProvider;
			_documentDatabase = documentDatabase;
			_database = database;

			// Documents are stored with the report name as id and no sequence; each write gives
			// the timestamp the next value after the parsed current one, the timestamp is left out
			// of the serialized body, and after a write the stored id and timestamp are copied
			// back onto the DTO, which is how UpdateReportAsync learns the new timestamp.
			_documentDatabase.Configure<CategoryReportDto>(
				DocumentConfiguration.Create<CategoryReportDto>()
				                     .SetDocumentType("CategoryReport")
				                     .SetId(r => r.ReportName, false)
				                     .DisableSequence()
				                     .SetComputedTimestamp(t => t.Timestamp, t => RandomSequence.Parse(t).Next().Format())
				                     .DoNotSerialize(t => t.Timestamp)
				                     .SetUpdateDocumentMetadata((r, dm) =>
				                                                {
					                                                r.ReportName = dm.Id;
					                                                r.Timestamp  = dm.Timestamp;
					                                                return r;
				                                                }));
		}

		public async Task<RandomSequence> GetReportTimestampAsync(CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.GetReport"))
			using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
			{
				var document = await _documentDatabase.GetAsync<CategoryReportDto>(connection, DocumentQuery.All.WithIds(_publicReportName), cancellationToken).ConfigureAwait(false);

				// Yields the default value when no document has the public name; SingleOrDefault
				// throws if more than one is returned.
				return document.Select(r => RandomSequence.Parse(r.Timestamp)).SingleOrDefault();
			}
		}

		/// <summary>
		/// The report document write comes first, so a failing document create or update stops the
		/// call before any category row is touched. Within each kind, deletes run before updates
		/// and creates, and categories are handled before category groups. Commit is reached only
		/// when every step succeeds; an exception leaves the using block without committing.
		/// </summary>
		public async Task<RandomSequence> UpdateReportAsync(CategoryReportUpdate update, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.Update"))
			using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
			{
				var updatedReport = await UpdateReportAsync(transaction, update, cancellationToken).ConfigureAwait(false);

				// Each list is checked with Any, so an empty list issues no statement at all.
				if (update.DeleteCategories.Any())
				{
					await DeleteCategoriesAsync(transaction, update.DeleteCategories, cancellationToken).ConfigureAwait(false);
				}

				if (update.UpdateCategories.Any())
				{
					await UpdateCategoriesAsync(transaction, update.UpdateCategories, cancellationToken).ConfigureAwait(false);
				}

				if (update.CreateCategories.Any())
				{
					await CreateCategoriesAsync(transaction, update.CreateCategories, cancellationToken).ConfigureAwait(false);
				}

				if (update.DeleteCategoryGroups.Any())
				{
					await DeleteCategoryGroupsAsync(transaction, update.DeleteCategoryGroups, cancellationToken).ConfigureAwait(false);
				}

				if (update.UpdateCategoryGroups.Any())
				{
					await UpdateCategoryGroupsAsync(transaction, update.UpdateCategoryGroups, cancellationToken).ConfigureAwait(false);
				}

				if (update.CreateCategoryGroups.Any())
				{
					await CreateCategoryGroupsAsync(transaction, update.CreateCategoryGroups, cancellationToken).ConfigureAwait(false);
				}

				transaction.Commit();
				// This is the timestamp the document database wrote back onto the DTO, not the one
				// the caller sent.
				return RandomSequence.Parse(updatedReport.Timestamp);
			}
		}

		/// <summary>
		/// Removes the report only when the stored document still carries the given timestamp.
		/// </summary>
		public async Task DeleteReportAsync(RandomSequence timestamp, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.Delete"))
			using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
			{
				var updatedDocuments = await _documentDatabase.DeleteAsync<CategoryReportDto>(
					transaction,
					DocumentQuery.All
					             .WithIds(_publicReportName)
					             .WithTimestamp(timestamp.Format()),
					cancellationToken).ConfigureAwait(false);

				// A count other than one, whether from a changed timestamp or an absent document,
				// throws before either table is cleared.
				if (updatedDocuments != 1)
				{
					throw new System.Data.DBConcurrencyException($"Category report '{_publicReportName}' not deleted.");
				}

				// Cancellation is checked between statements so a cancelled call stops before
				// reaching the commit.
				cancellationToken.ThrowIfCancellationRequested();

				// Both tables are emptied without a filter, so all categories and groups go with
				// the report document.
				await transaction.ExecuteNonQueryAsync(_databaseProvider.DeleteAllCategoryGroupsSql(), cancellationToken).ConfigureAwait(false);

				cancellationToken.ThrowIfCancellationRequested();

				await transaction.ExecuteNonQueryAsync(_databaseProvider.DeleteAllCategoriesSql(), cancellationToken).ConfigureAwait(false);

				transaction.Commit();
			}
		}

		/// <summary>
		/// Columns are mapped by position as listed in GetAllCategoriesSql, and Other is read from
		/// a JSON object of string values into a dictionary. ToArray runs inside the using, so all
		/// rows are read while the connection is open.
		/// </summary>
		public async Task<ReportCategory[]> GetCategoriesAsync(CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.GetCategories"))
			using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
			{
				return connection.EnumerateValues(_databaseProvider.GetAllCategoriesSql())
				                 .Select(r => new ReportCategory
				                              {
					                              CategoryId      = r[0].AsInt32(),
					                              Name            = r[1].AsString(),
					                              UpdatedUtcTime  = r[2].AsUtcDateTime(),
					                              Timestamp       = RandomSequence.Parse(r[3].AsString()),
					                              Other           = JsonConvert.DeserializeObject<Dictionary<string, string>>(r[4].AsString()),
				                              })
				                 .ToArray();
			}
		}

		/// <summary>
		/// Same positional mapping as GetCategoriesAsync over the nine columns of
		/// GetAllCategoryGroupsSql; the GroupKeyHash and GroupKey columns fill KeyHash and Key.
		/// </summary>
		public async Task<ReportCategoryGroup[]> GetCategoryGroupsAsync(CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.GetCategoryGroups"))
			using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
			{
				return connection.EnumerateValues(_databaseProvider.GetAllCategoryGroupsSql())
				                 .Select(r => new ReportCategoryGroup
				                              {
					                              CategoryGroupId = r[0].AsString(),
					                              ReportGroupType = r[1].AsByte(),
					                              KeyHash         = r[2].AsString(),
					                              SchemaName      = r[3].AsString(),
					                              Key             = r[4].AsString(),
					                              CategoryId      = r[5].AsInt32(),
					                              UpdatedUtcTime  = r[6].AsUtcDateTime(),
					                              Timestamp       = RandomSequence.Parse(r[7].AsString()),
					                              Other           = JsonConvert.DeserializeObject<Dictionary<string, string>>(r[8].AsString()),
				                              })
				                 .ToArray();
			}
		}

		/// <summary>
		/// A null timestamp on the update means the document is created; any other value updates
		/// the existing document, passing that timestamp along with the name. Either way the
		/// returned DTO holds the new timestamp set by the configured metadata callback.
		/// </summary>
		private async Task<CategoryReportDto> UpdateReportAsync(IDatabaseTransaction transaction, CategoryReportUpdate update, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.UpdateReport"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				return update.Timestamp == null
				       ? await _documentDatabase.CreateAsync(transaction, new CategoryReportDto { ReportName = _publicReportName }, cancellationToken).ConfigureAwait(false)
				       : await _documentDatabase.UpdateAsync(transaction, new CategoryReportDto { ReportName = _publicReportName, Timestamp = update.Timestamp.Format() }, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Inserts all new categories in a single call, giving values in the same order as the
		/// columns read by GetAllCategoriesSql.
		/// </summary>
		private async Task CreateCategoriesAsync(IDatabaseTransaction transaction, ReportCategory[] categories, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.CreateCategories"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				// SpecifyKind changes only the Kind flag of UpdatedUtcTime to Unspecified, not its
				// clock value; the same conversion is used for updates and for category groups.
				var rows = categories.Select(t => DbRow.Create(
					                             t.CategoryId,
					                             t.Name,
					                             DateTime.SpecifyKind(t.UpdatedUtcTime, DateTimeKind.Unspecified),
					                             t.Timestamp.Format(),
					                             JsonConvert.SerializeObject(t.Other, JsonSettings.Default)))
				                     .ToArray();

				await transaction.InsertRowsAsync(_databaseProvider.CategoryTable, rows, cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task UpdateCategoriesAsync(IDatabaseTransaction transaction, ReportCategory[] categories, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.UpdateCategoriesAsync"))
			{
				foreach (var category in categories)
				{
					cancellationToken.ThrowIfCancellationRequested();

					var result = await transaction.ExecuteNonQueryAsync(_databaseProvider.UpdateCategorySql(),
					                                                    new[]
					                                                    {
						                                                    DbQueryParameter.Create(nameof(category.CategoryId), category.CategoryId),
						                                                    DbQueryParameter.Create(nameof(category.Name),         category.Name),
						                                                    DbQueryParameter.Create(nameof(category.UpdatedUtcTime), DateTime.SpecifyKind(category.UpdatedUtcTime, DateTimeKind.Unspecified)),
						                                                    DbQueryParameter.Create(nameof(category.Timestamp), category.Timestamp.Format()),
						                                                    DbQueryParameter.Create(nameof(category.Other), JsonConvert.SerializeObject(category.Other, JsonSettings.Default))
					                                                    },
					                                                    cancellationToken)
					                          .ConfigureAwait(false);

					if (result != 1)
					{
						throw new System.Data.DBConcurrencyException($"Category '{category.CategoryId}' not updated.");
					}
				}
			}
		}

		/// <summary>
		/// Deletes by id in batches of 100, each with its own parameters CategoryId0 upward; 250
		/// ids, for example, give statements with 100, 100 and 50 parameters. Unlike updates, the
		/// number of deleted rows is not checked, so ids that match nothing are passed over.
		/// </summary>
		private async Task DeleteCategoriesAsync(IDatabaseTransaction transaction, int[] categories, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.DeleteCategoriesAsync"))
			{
				// split to small batches because sqlite has maximum number of parameters coded in being 999
				const int maxQueryParameterCount = 100;
				foreach (var batch in categories.Batch(maxQueryParameterCount))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var batchArray      = batch.ToArray();
					var batchParameters = batchArray.Select((id, i) => DbQueryParameter.Create("CategoryId" + i, id))
					                                .ToArray();

					// Parameter names restart at 0 for each batch, so every batch's query reuses
					// CategoryId0, CategoryId1 and so on.
					var query = _databaseProvider.DeleteCategoriesSql(batchParameters.Select(p => p.Name));
					await transaction.ExecuteNonQueryAsync(query, batchParameters, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Inserts all new groups in one call, with values in the column order of
		/// GetAllCategoryGroupsSql and the same Unspecified kind conversion as for categories.
		/// </summary>
		private async Task CreateCategoryGroupsAsync(IDatabaseTransaction transaction, ReportCategoryGroup[] categoryGroups, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.CreateCategoryGroups"))
			{
				cancellationToken.ThrowIfCancellationRequested();

				var rows = categoryGroups.Select(t => DbRow.Create(
					                                 t.CategoryGroupId,
					                                 t.ReportGroupType,
					                                 t.KeyHash,
					                                 t.SchemaName,
					                                 t.Key,
					                                 t.CategoryId,
					                                 DateTime.SpecifyKind(t.UpdatedUtcTime, DateTimeKind.Unspecified),
					                                 t.Timestamp.Format(),
					                                 JsonConvert.SerializeObject(t.Other, JsonSettings.Default)))
				                         .ToArray();

				await transaction.InsertRowsAsync(_databaseProvider.CategoryGroupTable, rows, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Same per-row update and single-row check as UpdateCategoriesAsync, keyed by
		/// CategoryGroupId; KeyHash and Key are passed as GroupKeyHash and GroupKey because those
		/// are the parameter names in UpdateCategoryGroupSql.
		/// </summary>
		private async Task UpdateCategoryGroupsAsync(IDatabaseTransaction transaction, ReportCategoryGroup[] categoryGroups, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.UpdateCategoryGroupsAsync"))
			{
				foreach (var categoryGroup in categoryGroups)
				{
					cancellationToken.ThrowIfCancellationRequested();

					var result = await transaction.ExecuteNonQueryAsync(_databaseProvider.UpdateCategoryGroupSql(),
					                                                    new[]
					                                                    {
						                                                    DbQueryParameter.Create(nameof(categoryGroup.CategoryGroupId), categoryGroup.CategoryGroupId),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.ReportGroupType), categoryGroup.ReportGroupType),
						                                                    DbQueryParameter.Create("GroupKeyHash", categoryGroup.KeyHash),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.SchemaName), categoryGroup.SchemaName),
						                                                    DbQueryParameter.Create("GroupKey", categoryGroup.Key),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.CategoryId), categoryGroup.CategoryId),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.UpdatedUtcTime), DateTime.SpecifyKind(categoryGroup.UpdatedUtcTime, DateTimeKind.Unspecified)),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.Timestamp), categoryGroup.Timestamp.Format()),
						                                                    DbQueryParameter.Create(nameof(categoryGroup.Other), JsonConvert.SerializeObject(categoryGroup.Other, JsonSettings.Default))
					                                                    },
					                                                    cancellationToken)
					                          .ConfigureAwait(false);

					if (result != 1)
					{
						throw new System.Data.DBConcurrencyException($"Category group '{categoryGroup.CategoryGroupId}' not updated.");
					}
				}
			}
		}

		/// <summary>
		/// Batched delete like DeleteCategoriesAsync, with parameters CategoryGroupId0 upward in
		/// each batch of up to 100 string ids.
		/// </summary>
		private async Task DeleteCategoryGroupsAsync(IDatabaseTransaction transaction, string[] categoryGroups, CancellationToken cancellationToken)
		{
			using (Profiler.Task("CategoryReport.DeleteCategoryGroupsAsync"))
			{
				// split to small batches because sqlite has maximum number of parameters coded in being 999
				const int maxQueryParameterCount = 100;
				foreach (var batch in categoryGroups.Batch(maxQueryParameterCount))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var batchParameters = batch.Select((id, i) => DbQueryParameter.Create("CategoryGroupId" + i, id)).ToArray();

					var query = _databaseProvider.DeleteCategoryGroupsSql(batchParameters.Select(p => p.Name));
					await transaction.ExecuteNonQueryAsync(query, batchParameters, cancellationToken).ConfigureAwait(false);
				}
			}
		}
	}
}
