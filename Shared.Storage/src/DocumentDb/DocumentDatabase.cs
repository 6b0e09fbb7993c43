using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// The document database of one database file: each call runs in a connection or
    /// transaction of its own.
    /// </summary>
    public class DocumentDatabase
    {
        private readonly ISqlDatabase _database;
        private readonly SqlDocumentDatabase _documentDatabase;

        public DocumentDatabase(ISqlDatabaseProvider databaseProvider, SqlDocumentDatabase documentDatabase, SqlConnectionInfo connectionInfo)
        {
            _database = databaseProvider.GetDatabase(connectionInfo);
            _documentDatabase = documentDatabase;
        }

        /// <summary>
        /// This forwards to the SqlDocumentDatabase given to the constructor, so anything else
        /// holding that instance gets the same configuration.
        /// </summary>
        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            _documentDatabase.Configure(configuration);
        }

        public async Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            // Commit is reached only when the write returns. An exception leaves the transaction
            // uncommitted when it is disposed.
            using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await _documentDatabase.CreateAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public async Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await _documentDatabase.UpdateAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public async Task<int> DeleteAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            using (var transaction = await _database.StartTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await _documentDatabase.DeleteAsync<T>(transaction, query, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// Reads use a plain connection, not a transaction.
        /// </summary>
        public async Task<T[]> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                return await _documentDatabase.GetAsync<T>(connection, query, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
