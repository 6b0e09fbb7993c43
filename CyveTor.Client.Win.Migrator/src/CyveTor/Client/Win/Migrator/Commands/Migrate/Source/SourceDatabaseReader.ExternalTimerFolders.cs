/*
 * Reads folder rows from the Tag table of the source database, either the children of one parent
 * through TagTag or a given set of ids, and groups TagTag pairings per folder. The two folder
 * readers are lazy iterators: each opens its own connection when enumeration begins, checks
 * cancellation before the query and before every row, and releases the connection when enumeration
 * ends or the enumerator is disposed. GetLambdas instead reads all of its rows at once and returns
 * arrays.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Because this is an iterator, nothing runs until the first MoveNext, so a cancellation
        /// exception surfaces during enumeration, not at the call.
        /// </summary>
        public IEnumerable<SourceFolder> GetExternalTimerFolders(CancellationToken cancellationToken, int parentId)
        {
            // The parent id is bound as @parentId: the folders are its children in TagTag.
            var query = GetExternalTimerFoldersQuery;

            using (CommandFactory.Create("source-read", null))
            using (var conn = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var reader = conn.Query(query, new KeyValuePair<string, object>("parentId", parentId)).GetEnumerator())
                {
                    while (reader.MoveNext())
                    {
                        // Checked per row so a long read stops between folders; folders already
                        // yielded stay with the caller.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Column order matches the SELECT: Id, Path, IdleGapMax,
                        // FolderSampleLength, given to the folder's id, name, color and key.
                        yield return new SourceFolder(
                            folderId: (int)DbNumber(reader.Current[0]),
                            displayName: DbString(reader.Current[1]),
                            color: (int)DbNumber(reader.Current[2]),
                            key: DbString(reader.Current[3])
                        );
                    }
                }
            }
        }
        
        public IEnumerable<SourceFolder> GetExternalTimerFolders(CancellationToken cancellationToken, int[] folderIds)
        {
            // The ids go into the SQL text rather than parameters: for { 3, 7 } the list is "3,7",
            // giving WHERE Id in (3,7).
            string folderIdsString = string.Join(",", folderIds);

            var query = string.Format(GetExternalTimerFoldersQueryForSpecificFolders, folderIdsString);
            
            using (CommandFactory.Create("source-read", null))
            using (var conn = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // No parameters are passed here, since the ids are already part of the query text.
                using (var reader = conn.Query(query).GetEnumerator())
                {
                    while (reader.MoveNext())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        yield return new SourceFolder(
                            folderId: (int)DbNumber(reader.Current[0]),
                            displayName: DbString(reader.Current[1]),
                            color: (int)DbNumber(reader.Current[2]),
                            key: DbString(reader.Current[3])
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Returns one array per folder id that has TagTag rows, ordered by folder id; each inner
        /// array holds the lastChildId values ordered by firstChildId. A folder without rows gets
        /// no entry, so outer positions need not match positions in externalFolderIds.
        /// </summary>
        public int[][] GetLambdas(int[] externalFolderIds, CancellationToken cancellationToken)
        {
            var externalFolderIdsAsQueryList = GetQueryListOfIntegers(externalFolderIds);

            // The same id list serves both IN ({0}) lists of the query, one in each subquery.
            var query = GetLambdasQuery.Format(externalFolderIdsAsQueryList);

            using (var conn = OpenConnection(cancellationToken))
            {
                var reader = conn.Query(query);
                // The final ToArray runs the whole chain inside the using block, so every row is
                // read before the connection is disposed.
                return reader
                    .Select(row => new
                        {
                            FirstChildId = (int)DbNumber(row[0]),
                            LastChildId = (int)DbNumber(row[1]),
                            FolderId = (int)DbNumber(row[2]),
                        })
                    .GroupBy(row => row.FolderId)
                    .OrderBy(r => r.Key)
                    .Select(group =>
                    {
                        // For folder 5 with rows (firstChildId 8, lastChildId 5) and (2, 5),
                        // ordering by firstChildId puts 2 before 8, and the inner array is [5, 5].
                        return group
                            .OrderBy(r => r.FirstChildId)
                            .Select(r => r.LastChildId)
                            .ToArray();
                    })
                    .ToArray();
            }
        }

        #region table: Tag
        /// <summary>
        /// Only the parent's children with State 0 and non-negative IdleGapMax and FolderSampleLength
        /// are returned.
        /// </summary>
        private const string GetExternalTimerFoldersQuery = @"
            SELECT Id, Path, IdleGapMax, FolderSampleLength
            FROM Tag
            WHERE State = 0 AND IdleGapMax >= 0 AND FolderSampleLength >= 0
                AND Id IN (SELECT ChildId FROM TagTag WHERE TagId = @parentId)
        ";

        /// <summary>
        /// Unlike the parent query, this one has no State filter, so requested folders come back
        /// whatever their State.
        /// </summary>
        private const string GetExternalTimerFoldersQueryForSpecificFolders = @"
            SELECT Id, Path, IdleGapMax, FolderSampleLength
            FROM Tag
            WHERE Id in ({0}) AND IdleGapMax >= 0 AND FolderSampleLength >= 0
        ";
        #endregion table: Tag

        #region table: TagTag
        /// <summary>
        /// Both subqueries number each folder's TagTag rows, one ordered by TagId and one by
        /// ChildId, and are then joined on the folder and that number, so a row pairs ids of the
        /// same folder only.
        /// </summary>
        private const string GetLambdasQuery = @"
            select firstChildId, lastChildId, folder
            from
            (
	            select TagId as firstChildId, ChildId as folder, row_number() OVER (PARTITION BY ChildId ORDER BY TagId) -1 as lambdaIndex
	            from TagTag
	            where ChildId in ({0})
            ) a
            inner join
            (
	            select ChildId as lastChildId, row_number() OVER (PARTITION BY ChildId ORDER BY ChildId) -1 as lambdaIndex
	            from TagTag
	            where ChildId in ({0})
            ) b on a.folder = b.lastChildId and a.lambdaIndex = b.lambdaIndex
        ";
        #endregion table: TagTag
    }
}
