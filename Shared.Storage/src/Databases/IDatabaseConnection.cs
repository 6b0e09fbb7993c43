using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    public interface IDatabaseConnection : IDatabaseQueryable, IDisposable
    {
        /// <summary>
        /// Reads the rows of the query and hands them on in batches of batchSize rows.
        /// </summary>
        Task EnumerateValuesInBatchesAsync(string sql, int batchSize, Func<IReadOnlyList<object[]>, CancellationToken, Task> processBatchAsync, CancellationToken cancellationToken);
    }
}
