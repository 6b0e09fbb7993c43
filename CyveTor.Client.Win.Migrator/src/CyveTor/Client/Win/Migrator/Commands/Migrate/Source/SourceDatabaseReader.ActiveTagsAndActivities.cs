/*
 * Streams rows from the source database as migration records: tag lists for the given list ids,
 * each with data built from its ListModified rows, and the activities of one user id that have no
 * parent activity. Both methods are iterators, so each connection and command scope opens only
 * when enumeration starts and stays open until the caller finishes or disposes the enumerator.
 * Cancellation is checked before each query and before each yielded row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.Database;
using Shared.Storage;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Runs two queries on one connection: it first loads all ListModified rows into a lookup,
        /// then streams ListTag rows and joins each one to that lookup.
        /// </summary>
        public IEnumerable<SourceGroupList> GetActiveTags(CancellationToken cancellationToken, params int[] groupIds)
        {
            using (CommandFactory.Create("Reading active tags", null))
            using (var db = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The list ids are written into the SQL text, and the parameter array stays empty.
                // Ordering by Created means rows reach the grouping in creation order.
                var modifiedTagsText = $"SELECT [ListModified].Data, [ListModified].Created FROM [ListModified] WHERE [ListModified].ListId IN({string.Join(", ", groupIds)}) ORDER BY [ListModified].Created";
                // The whole ListModified result is read into a dictionary before the tag query
                // starts. Each tag then needs only an in-memory lookup, not another query.
                var tagDurations = db.Query(modifiedTagsText, Array.Empty<KeyValuePair<string, object>>())
                    .Select(DelegateCache.Instance.ToFolderKey)
                    .GroupBy(DelegateCache.Instance.GetFolderOrder)
                    .ToDictionary(DelegateCache.Instance.GetGroupOrder, DelegateCache.Instance.OrderGroupIds);

                cancellationToken.ThrowIfCancellationRequested();
                var queryText = $"SELECT [ListTag].Data, [ListTag].LocalVersion, [ListTag].ListId FROM [ListTag] WHERE [ListTag].ListId IN ({string.Join(", ", groupIds)}) ORDER BY [ListTag].Data";
                using (var resultIterator = db.Query(queryText, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator())
                {
                    while (resultIterator.MoveNext())
                    {
                        var listTagData = resultIterator.Current;
                        cancellationToken.ThrowIfCancellationRequested();

                        // Column 0 (Data) is both the first argument and the dictionary key. A tag
                        // whose Data has no entry in tagDurations makes the indexer throw
                        // KeyNotFoundException, which ends the enumeration.
                        yield return new SourceGroupList((int)listTagData[0],
                            (Guid)listTagData[1],
                            (int)listTagData[2],
                            tagDurations[(int)listTagData[0]]);
                    }
                }
            }
        }

        public IEnumerable<SourceActivity> GetActivities(CancellationToken cancellationToken, int groupId)
        {
            using (var db = OpenConnection(cancellationToken))
            {
                // The scope is held outside a using block because it must end when the first row
                // arrives, not when the method ends.
                var queryScope = CommandFactory.Create("Reading activities", null);
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // ActivityId IS NULL keeps only activities without a parent, and groupId is
                    // matched against UserId.
                    var queryText = $"SELECT [Activity].Id, [Activity].Name, [Activity].StartDateTimeOffset, [Activity].StartDateTimeUtc, [Activity].EndDateTimeOffset, [Activity].EndDateTimeUtc, [Activity].Color FROM [Activity] WHERE [Activity].UserId = {groupId} AND [Activity].ActivityId IS NULL ORDER BY [Activity].Id";

                    using (var resultIterator = db.Query(queryText, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator())
                    {
                        while (resultIterator.MoveNext())
                        {
                            var activityData = resultIterator.Current;
                            // Closes the reading scope as soon as the first row arrives, so it
                            // spans only the query wait. Setting it to null stops later rows and
                            // the finally block from disposing it again.
                            queryScope?.Dispose();
                            queryScope = null;
                            cancellationToken.ThrowIfCancellationRequested();

                            // The seven columns: id, name, start and end (each offset and UTC
                            // time), color; the activity belongs to the group read, in no group list.
                            yield return new SourceActivity((int)activityData[0],
                                activityData[1] as string,
                                groupId,
                                null,
                                new SourceLocalDateTime((DateTime)activityData[2], (DateTime)activityData[3]),
                                new SourceLocalDateTime((DateTime)activityData[4], (DateTime)activityData[5]),
                                activityData[6] as string);
                        }
                    }
                }
                finally
                {
                    // Disposes the scope only if it is still held. That happens when no row came
                    // back, an exception was thrown, or the caller stopped before the first row.
                    queryScope?.Dispose();
                }
            }
        }
    }
}
