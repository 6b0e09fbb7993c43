using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Stores documents as JSON rows of the Document table, inside the caller's connection or
    /// transaction. Each document type must be configured before use.
    /// </summary>
    public class SqlDocumentDatabase
    {
        private readonly ISqlDocumentDatabaseProvider _provider;
        private readonly ISequence _sequence;
        /// <summary>
        /// Holds one DocumentConfiguration&lt;T&gt; per document type T, keyed by typeof(T), and
        /// GetConfiguration casts it back. Configuring a type again replaces its entry.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _configurations = new ConcurrentDictionary<Type, object>();

        public SqlDocumentDatabase(ISqlDocumentDatabaseProvider provider, ISequence sequence)
        {
            _provider = provider;
            _sequence = sequence;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            _configurations[typeof(T)] = configuration;
        }

        /// <summary>
        /// The id comes from the sequence named "Document/" plus the document type, or from the
        /// document itself when the sequence is disabled. A null id throws before any row is
        /// written.
        /// </summary>
        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // The sequence is read inside the caller's transaction, and its number is written in
            // invariant culture, so 42 becomes "42".
            var id = configuration.UseSequence
                ? (await _sequence.NextAsync(transaction, "Document/" + configuration.DocumentType, cancellationToken).ConfigureAwait(false)).ToString(CultureInfo.InvariantCulture)
                : configuration.GetId(document);
            if (id == null)
                throw new InvalidOperationException($"Document of type '{configuration.DocumentType}' has no id.");

            var metadata = CreateMetadata(configuration, document, id, configuration.NextTimestamp(configuration.GetTimestamp(document)));
            var content = configuration.Serialize(document);

            await transaction.ExecuteNonQueryAsync(_provider.CreateDocumentSql(), new[]
            {
                DbQueryParameter.Create("Id", metadata.Id),
                DbQueryParameter.Create("Key", metadata.Key),
                DbQueryParameter.Create("IndexValue", metadata.IndexValue),
                DbQueryParameter.Create("Owner", metadata.Owner),
                DbQueryParameter.Create("Timestamp", metadata.Timestamp),
                DbQueryParameter.Create("Content", content),
                DbQueryParameter.Create("DocumentType", configuration.DocumentType),
                DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime),
            }, cancellationToken).ConfigureAwait(false);

            // Returns the document loaded from the stored content and the new metadata, not the
            // instance passed in.
            return configuration.Load(content, metadata);
        }

        /// <summary>
        /// Throws DBConcurrencyException when the document is gone or, with a computed timestamp,
        /// when it was saved by someone else since it was loaded.
        /// </summary>
        public async Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // This is the timestamp the document was loaded with. When present it is sent as
            // @Timestamp and picks the SQL that requires it to match. When null, only a missing
            // row fails.
            var currentTimestamp = configuration.GetTimestamp(document);
            var metadata = CreateMetadata(configuration, document, configuration.GetId(document), configuration.NextTimestamp(currentTimestamp));
            var content = configuration.Serialize(document);

            var parameters = new List<DbQueryParameter>
            {
                DbQueryParameter.Create("Id", metadata.Id),
                DbQueryParameter.Create("DocumentType", configuration.DocumentType),
                DbQueryParameter.Create("IndexValue", metadata.IndexValue),
                DbQueryParameter.Create("Owner", metadata.Owner),
                DbQueryParameter.Create("NewTimestamp", metadata.Timestamp),
                DbQueryParameter.Create("Content", content),
                DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime),
            };
            // @Key is sent, and the SQL variant chosen, only for configurations with a computed
            // key.
            if (configuration.HasComputedKey)
                parameters.Add(DbQueryParameter.Create("Key", metadata.Key));
            if (currentTimestamp != null)
                parameters.Add(DbQueryParameter.Create("Timestamp", currentTimestamp));

            var count = await transaction.ExecuteNonQueryAsync(
                _provider.UpdateDocumentSql(configuration.HasComputedKey, currentTimestamp != null),
                parameters.ToArray(), cancellationToken).ConfigureAwait(false);
            // Any count other than exactly one throws, including zero for a missing id or a
            // changed timestamp.
            if (count != 1)
                throw new DBConcurrencyException($"Document '{configuration.DocumentType}/{metadata.Id}' with timestamp '{currentTimestamp}' not found.");

            return configuration.Load(content, metadata);
        }

        public Task<int> DeleteAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // Returns the number of rows the delete reports.
            return transaction.ExecuteNonQueryAsync(_provider.DeleteDocumentSql(query), GetQueryParameters(configuration.DocumentType, query), cancellationToken);
        }

        public Task<T[]> GetAsync<T>(IDatabaseQueryable queryable, DocumentQuery query, CancellationToken cancellationToken)
        {
            // Cancellation is checked only here, and the rows are then read synchronously.
            cancellationToken.ThrowIfCancellationRequested();
            var configuration = GetConfiguration<T>();

            return Task.FromResult(queryable
                .EnumerateValues(_provider.QuerySql(query), GetQueryParameters(configuration.DocumentType, query))
                .Select(row => configuration.Load(row[6].AsString(), new DocumentMetadata
                {
                    Id = row[0].AsString(),
                    Key = row[1].AsString(),
                    IndexValue = row[2].AsString(),
                    Owner = row[3].AsString(),
                    UpdatedUtcTime = row[4].AsUtcDateTime(),
                    Timestamp = row[5].AsString(),
                }))
                .ToArray());
        }

        public Task<DocumentTimestamp[]> GetTimestampsAsync<T>(IDatabaseQueryable queryable, DocumentQuery query, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var configuration = GetConfiguration<T>();

            return Task.FromResult(queryable
                .EnumerateValues(_provider.QueryTimestampsSql(query), GetQueryParameters(configuration.DocumentType, query))
                .Select(row => new DocumentTimestamp(row[0].AsString(), row[1].AsString()))
                .ToArray());
        }

        private static DocumentMetadata CreateMetadata<T>(DocumentConfiguration<T> configuration, T document, string id, string timestamp)
        {
            return new DocumentMetadata
            {
                Id = id,
                Key = configuration.GetKey(document),
                IndexValue = configuration.GetIndex(document),
                Timestamp = timestamp,
                UpdatedUtcTime = configuration.GetUpdatedUtcTime(document),
            };
        }

        private static DbQueryParameter[] GetQueryParameters(string documentType, DocumentQuery query)
        {
            var parameters = new List<DbQueryParameter> { DbQueryParameter.Create("DocumentType", documentType) };
            AddListParameters(parameters, "Id", query.Ids);
            AddListParameters(parameters, "Key", query.Keys);
            AddListParameters(parameters, "IndexValue", query.Indexes);
            AddListParameters(parameters, "Owner", query.Owners);
            if (query.Timestamp != null)
                parameters.Add(DbQueryParameter.Create("Timestamp", query.Timestamp));
            return parameters.ToArray();
        }

        private static void AddListParameters(List<DbQueryParameter> parameters, string name, string[] values)
        {
            // A null list sends no parameters, and neither does an empty one.
            if (values != null)
                parameters.AddRange(values.Select((v, i) => DbQueryParameter.Create(name + (i + 1).ToString(CultureInfo.InvariantCulture), v)));
        }

        private DocumentConfiguration<T> GetConfiguration<T>()
        {
            // Throws for a type never passed to Configure. The cast holds because Configure stores
            // each configuration under its own typeof(T).
            if (!_configurations.TryGetValue(typeof(T), out var configuration))
                throw new InvalidOperationException($"Document type {typeof(T).Name} is not configured.");

            return (DocumentConfiguration<T>)configuration;
        }
    }
}
