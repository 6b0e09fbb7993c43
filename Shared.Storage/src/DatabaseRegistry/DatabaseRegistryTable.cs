using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseRegistry
{
    /// <summary>
    /// Values by key kept in the database itself. Every write gives the row a new timestamp;
    /// update and delete take the timestamp the row was read with and fail when it has changed.
    /// Writes need a transaction.
    /// </summary>
    public class DatabaseRegistryTable
    {
        private readonly IDatabaseRegistryTableProvider _provider;

        public DatabaseRegistryTable(IDatabaseRegistryTableProvider provider)
        {
            _provider = provider;
        }

        public bool TableExists(IDatabaseQueryable queryable)
        {
            // Any returned row counts as the table existing.
            return queryable.EnumerateValues(_provider.TableExistsSql()).Any();
        }

        public async Task EnsureCreatedAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken)
        {
            // Nothing is run when the table is already there, so repeated calls do no harm.
            if (!TableExists(queryable))
                await queryable.ExecuteScriptAsync(_provider.CreateScript(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when there is no row with the key.
        /// </summary>
        public DatabaseRegistryRow GetByKey(IDatabaseQueryable queryable, string key)
        {
            // SingleOrDefault throws if more than one row comes back for the key.
            return queryable.EnumerateValues(_provider.GetByKeySql(), DbQueryParameter.Create("RegistryKey", key))
                .Select(CreateRow)
                .SingleOrDefault();
        }

        public DatabaseRegistryRow[] GetByKeyStart(IDatabaseQueryable queryable, string keyStart)
        {
            // Appending % makes keyStart a prefix pattern; for example, "Database/" becomes
            // "Database/%".
            return queryable.EnumerateValues(_provider.GetByKeyStartSql(), DbQueryParameter.Create("RegistryKeyStart", keyStart + "%"))
                .Select(CreateRow)
                .ToArray();
        }

        public async Task<DatabaseRegistryRow> CreateAsync(IDatabaseQueryable queryable, string key, string value, CancellationToken cancellationToken)
        {
            // The new timestamp is a fresh GUID as 32 hex digits, so no two writes share one.
            var row = new DatabaseRegistryRow(key, value, Guid.NewGuid().ToString("N"), DateTime.UtcNow);
            // The queryable must be an IDatabaseTransaction; a plain connection fails the cast.
            await ((IDatabaseTransaction)queryable).ExecuteNonQueryAsync(_provider.CreateSql(), new[]
            {
                DbQueryParameter.Create("RegistryKey", row.Key),
                DbQueryParameter.Create("Value", row.Value),
                DbQueryParameter.Create("Timestamp", row.Timestamp),
                DbQueryParameter.Create("UpdatedUtcTime", row.UpdatedUtcTime),
            }, cancellationToken).ConfigureAwait(false);
            return row;
        }

        public async Task<DatabaseRegistryRow> UpdateAsync(IDatabaseQueryable queryable, string key, string value, string currentTimestamp, CancellationToken cancellationToken)
        {
            var row = new DatabaseRegistryRow(key, value, Guid.NewGuid().ToString("N"), DateTime.UtcNow);
            var count = await ((IDatabaseTransaction)queryable).ExecuteNonQueryAsync(_provider.UpdateSql(), new[]
            {
                DbQueryParameter.Create("RegistryKey", row.Key),
                DbQueryParameter.Create("Value", row.Value),
                DbQueryParameter.Create("Timestamp", row.Timestamp),
                DbQueryParameter.Create("UpdatedUtcTime", row.UpdatedUtcTime),
                DbQueryParameter.Create("CurrentTimestamp", currentTimestamp),
            }, cancellationToken).ConfigureAwait(false);
            // No row updated means the key is missing or another write changed its timestamp; the
            // caller has to read the row again before retrying.
            if (count != 1)
                throw new DBConcurrencyException($"Registry key '{key}' with timestamp '{currentTimestamp}' not found.");
            return row;
        }

        public async Task DeleteAsync(IDatabaseQueryable queryable, string key, string timestamp)
        {
            var count = await ((IDatabaseTransaction)queryable).ExecuteNonQueryAsync(_provider.DeleteSql(), new[]
            {
                DbQueryParameter.Create("RegistryKey", key),
                DbQueryParameter.Create("CurrentTimestamp", timestamp),
            }, CancellationToken.None).ConfigureAwait(false);
            // Same check as in UpdateAsync: a missing key or a changed timestamp deletes nothing
            // and throws.
            if (count != 1)
                throw new DBConcurrencyException($"Registry key '{key}' with timestamp '{timestamp}' not found.");
        }

        private static DatabaseRegistryRow CreateRow(object[] row)
        {
            // The column order key, value, timestamp, updated time must match what the provider's
            // queries select.
            return new DatabaseRegistryRow(row[0].AsString(), row[1].AsString(), row[2].AsString(), row[3].AsUtcDateTime());
        }
    }
}
