/*
 * Stores one named user report in SQL. A single report document, kept through SqlDocumentDatabase,
 * holds the report's sequence timestamp, while the users live as rows in a separate table whose
 * SQL comes from the provider. The constructor registers how that document maps to its id and
 * timestamp, and the later document calls rely on that registration. An update runs in one
 * transaction that first creates or updates the report document, then deletes, updates and inserts
 * user rows, and commits only after every step succeeds. Deleting the report removes the document
 * only if its timestamp still matches, then clears the user table in the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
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

namespace Shared.Storage.Reporting.UserReporting.Sql
{
    public class SqlUserReportDatabase : IUserReportDatabase
    {
        private readonly string _publicReportName;
        private readonly ISqlUserReportDatabaseProvider _databaseProvider;
        private readonly SqlDocumentDatabase _documentDatabase;
        private readonly ISqlDatabase _database;

        public SqlUserReportDatabase(string reportName, ISqlDatabase database, ISqlUserReportDatabaseProvider userReportDatabaseProvider, SqlDocumentDatabase documentDatabase)
        {
            // Document id under which the report is stored; every query and write in this class
            // addresses this single id.
            _publicReportName = ReportNames.GetPublicName(reportName);
            _databaseProvider = userReportDatabaseProvider;
            _documentDatabase = documentDatabase;
            _database = database;
            // Registers the mapping before any other call: the report name is the document id, no
            // sequence is used, the stored timestamp is computed by parsing the current one and
            // taking Next, and Timestamp is kept out of the serialized body so it travels only as
            // document metadata.
            _documentDatabase.Configure<UserReportDto>(DocumentConfiguration
                .Create<UserReportDto>()
                .SetDocumentType("UserReport")
                .SetId(r => r.ReportName, false)
                .DisableSequence()
                .SetComputedTimestamp(t => t.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(t => t.Timestamp)
                .SetUpdateDocumentMetadata((r, dm) =>
                {
                    // Copies the stored id and new timestamp back onto the returned DTO, which is
                    // how UpdateReportAsync learns the timestamp it hands back.
                    r.ReportName = dm.Id;
                    r.Timestamp = dm.Timestamp;
                    return r;
                })
                );
        }

        public async Task<RandomSequence> GetReportTimestampAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.GetReport"))
            {
                using (var connection = await _database.OpenConnectionAsync(cancellationToken))
                {
                    // SingleOrDefault yields null when no report document exists, which callers
                    // treat as no report; more than one match throws.
                    return (await _documentDatabase.GetAsync<UserReportDto>(connection, DocumentQuery.All.WithIds(_publicReportName), cancellationToken))
                        .Select(r => RandomSequence.Parse(r.Timestamp))
                        .SingleOrDefault();
                }
            }
        }

        public async Task<RandomSequence> UpdateReportAsync(UserReportUpdate update, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.Update"))
            {
                using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The report document is written first; if that write throws, the transaction
                    // is disposed without Commit and no user rows are touched.
                    var updatedReport = await UpdateReportAsync(transaction, update, cancellationToken).ConfigureAwait(false);

                    // Deletes run before updates and inserts, so an id removed and re-added in the
                    // same update does not collide with its old row; empty arrays are skipped so
                    // no statement runs for them.
                    if (update.DeleteUsers.Any())
                    {
                        await DeleteUsersAsync(transaction, update.DeleteUsers, cancellationToken).ConfigureAwait(false);
                    }

                    if (update.UpdateUsers.Any())
                    {
                        await UpdateUsersAsync(transaction, update.UpdateUsers, cancellationToken).ConfigureAwait(false);
                    }

                    if (update.CreateUsers.Any())
                    {
                        await CreateUsersAsync(transaction, update.CreateUsers, cancellationToken).ConfigureAwait(false);
                    }

                    // Commits only after every step succeeded; the returned timestamp is the one
                    // the document layer computed for this write.
                    transaction.Commit();

                    return RandomSequence.Parse(updatedReport.Timestamp);
                }
            }
        }

        public async Task DeleteReportAsync(RandomSequence timestamp, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.Delete"))
            {
                using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The delete is filtered by both id and the caller's timestamp, so a report
                    // changed since it was read matches no row.
                    var deletedRows = await _documentDatabase.DeleteAsync<UserReportDto>(transaction, DocumentQuery.All.WithIds(_publicReportName).WithTimestamp(timestamp.Format()), cancellationToken);
                    // Any count other than one, including zero when the timestamp is stale, aborts
                    // before the user rows are deleted.
                    if (deletedRows != 1)
                    {
                        throw new DBConcurrencyException($"User report '{_publicReportName}' not deleted.");
                    }
                    cancellationToken.ThrowIfCancellationRequested();

                    // Removes every user row along with the report; this runs in the same
                    // transaction as the document delete, so both are committed together.
                    await transaction.ExecuteNonQueryAsync(_databaseProvider.DeleteAllUsersSql(), cancellationToken).ConfigureAwait(false);

                    transaction.Commit();
                }
            }
        }

        public async Task<ReportUser[]> GetUsersAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.GetUsers"))
            {
                using (var connection = await _database.OpenConnectionAsync(cancellationToken))
                {
                    // Indexes 0 to 7 follow the column order of GetAllUsersSql, so reordering
                    // either side breaks the mapping; Other is stored as JSON text and parsed back
                    // into a dictionary here.
                    return connection.EnumerateValues(_databaseProvider.GetAllUsersSql())
                        .Select(r => new ReportUser
                        {
                            UserId = r[0].AsInt32(),
                            Key = r[1].AsString(),
                            Username = r[2].AsString(),
                            DisplayName = r[3].AsString(),
                            Name = r[4].AsString(),
                            UpdatedUtcTime = r[5].AsUtcDateTime(),
                            Timestamp = RandomSequence.Parse(r[6].AsString()),
                            Other = JsonConvert.DeserializeObject<Dictionary<string, string>>(r[7].AsString())
                        }).ToArray();
                }
            }
        }

        private async Task<UserReportDto> UpdateReportAsync(IDatabaseTransaction transaction, UserReportUpdate update, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.UpdateReport"))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A null timestamp means no report is known, so a new document is created;
                // otherwise the update carries the timestamp the caller last saw.
                if (update.Timestamp == null)
                {
                    return await _documentDatabase.CreateAsync(transaction, new UserReportDto
                        {
                            ReportName = _publicReportName
                        },
                        cancellationToken).ConfigureAwait(false);

                }
                else
                {
                    var reportDto = new UserReportDto
                    {
                        ReportName = _publicReportName,
                        Timestamp = update.Timestamp.Format()
                    };

                    return await _documentDatabase.UpdateAsync(transaction, reportDto, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private async Task CreateUsersAsync(IDatabaseTransaction transaction, ReportUser[] users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.UpdateUsers"))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Values follow the column order in UserReportTables. The time is stored with its
                // kind set to Unspecified and read back in GetUsersAsync as UTC.
                var rows = users.Select(u => DbRow.Create(
                        u.UserId,
                        u.Key,
                        u.Username,
                        u.DisplayName,
                        u.Name,
                        DateTime.SpecifyKind(u.UpdatedUtcTime, DateTimeKind.Unspecified),
                        u.Timestamp.Format(),
                        JsonConvert.SerializeObject(u.Other, JsonSettings.Default)))
                    .ToArray();

                await transaction.InsertRowsAsync(_databaseProvider.UserTable, rows, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task UpdateUsersAsync(IDatabaseTransaction transaction, ReportUser[] users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.UpdateUsers"))
            {
                foreach (var user in users)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Parameter names match the placeholders in UpdateUserSql; the key is passed
                    // as UserKey because that is the column name, not the property name.
                    if (await transaction.ExecuteNonQueryAsync(_databaseProvider.UpdateUserSql(), new[]
                        {
                            DbQueryParameter.Create(nameof(ReportUser.UserId), user.UserId),
                            DbQueryParameter.Create("UserKey", user.Key),
                            DbQueryParameter.Create(nameof(ReportUser.Username), user.Username),
                            DbQueryParameter.Create(nameof(ReportUser.DisplayName), user.DisplayName),
                            DbQueryParameter.Create(nameof(ReportUser.Name), user.Name),
                            DbQueryParameter.Create(nameof(ReportUser.UpdatedUtcTime), DateTime.SpecifyKind(user.UpdatedUtcTime, DateTimeKind.Unspecified)),
                            DbQueryParameter.Create(nameof(ReportUser.Timestamp), user.Timestamp.Format()),
                            DbQueryParameter.Create(nameof(ReportUser.Other), JsonConvert.SerializeObject(user.Other, JsonSettings.Default))
                        }, cancellationToken).ConfigureAwait(false) != 1)
                    {
                        // Exactly one row must change per user; any other count throws, which
                        // leaves the whole transaction uncommitted, including the report write.
                        throw new DBConcurrencyException($"User '{user.UserId}' not updated.");
                    }
                }
            }
        }

        private async Task DeleteUsersAsync(IDatabaseTransaction transaction, int[] users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReport.DeleteUsers"))
            {
                // Each batch becomes one delete statement with its own parameter list.
                foreach (var userBatch in users.Batch(100))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The index restarts at zero for each batch, so three ids give UserId0,
                    // UserId1 and UserId2 within one statement.
                    var parameters = userBatch
                        .Select((id, i) => DbQueryParameter.Create("UserId" + i, id))
                        .ToArray();
                    await transaction.ExecuteNonQueryAsync(_databaseProvider.DeleteUsersSql(parameters.Select(p => p.Name)), parameters, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
