using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    public class SqliteDatabaseConnection : SqliteDatabaseQueryable, IDatabaseConnection
    {
        public SqliteDatabaseConnection(SqliteConnection connection)
            : base(connection, null)
        {
        }

        /// <summary>
        /// Rows reach the callback in lists of batchSize, and the last list may be shorter. For
        /// example, 2500 rows at 1000 give 1000, 1000 and 500. With no rows the callback is never
        /// called. The reader stays open while the callback runs.
        /// </summary>
        public async Task EnumerateValuesInBatchesAsync(string sql, int batchSize, Func<IReadOnlyList<object[]>, CancellationToken, Task> processBatchAsync, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, null))
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
            {
                var batch = new List<object[]>(batchSize);
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    batch.Add(ReadValues(reader));
                    if (batch.Count == batchSize)
                    {
                        await processBatchAsync(batch, cancellationToken).ConfigureAwait(false);
                        // A new list is allocated after each batch, so the callback may keep the
                        // list it was given.
                        batch = new List<object[]>(batchSize);
                    }
                }

                if (batch.Count > 0)
                    await processBatchAsync(batch, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// There is no transaction here, so disposing only closes the connection.
        /// </summary>
        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
