/*
 * Reads folders and active groups from a SQL Server Compact database as lazily enumerated rows.
 * Each reader holds a MutexHelper global mutex and an open connection for the whole enumeration.
 * Both are released when the loop ends or the enumerator is disposed. Cancellation is checked
 * before the query runs and before each row.
 */
using System;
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
    /// The columns in folderNames must come in this order: id (long), parent id, name (string),
    /// date. Rows are ordered by FolderId.
    /// </summary>
    private IEnumerable<SourceFolder> ReadFolders(
      CancellationToken cancelToken,
      params string[] folderNames)
    {
      // This is an iterator, so nothing here runs until the first MoveNext call.
      using (IDisposable disposable = (IDisposable) MutexHelper.CreateGlobalMutex((string) null, null))
      {
        using (SqlCeConnection connection = OpenConnection(cancelToken))
        {
          cancelToken.ThrowIfCancellationRequested();
          string query = "SELECT " + string.Join(", ", folderNames.Select(column => "f." + column)) + " From Folder f ORDER BY FolderId";
          foreach (object[] row in connection.Query(query))
          {
            cancelToken.ThrowIfCancellationRequested();
            long folderId = (long) row[0];
            // The `as` casts turn a DBNull value into null, so root folders get a null parent. The
            // hard casts throw InvalidCastException on an unexpected type.
            long? parentFolderId = row[1] as long?;
            DateTime? date = row[3] as DateTime?;
            yield return new SourceFolder(folderId, parentFolderId, (string) row[2], date);
          }
        }
      }
    }

    /// <summary>
    /// Columns are read by position from ag.*, so the ActiveGroup table's column order must match
    /// the indexes 0 to 9 below.
    /// </summary>
    private IEnumerable<SourceGroup> ReadActiveGroups(
      CancellationToken cancelToken,
      params int[] groupIds)
    {
      using (IDisposable disposable = (IDisposable) MutexHelper.CreateGlobalMutex((string) null, null))
      {
        using (SqlCeConnection connection = OpenConnection(cancelToken))
        {
          cancelToken.ThrowIfCancellationRequested();
          // The ids filter the rows as bound parameters (@groupId0, @groupId1, ...).
          KeyValuePair<string, object>[] parameters = groupIds.Select((id, i) => new KeyValuePair<string, object>("groupId" + i, id)).ToArray();
          // For example, the ids {5, 9} give "IN (@groupId0, @groupId1)".
          string query = "SELECT ag.* From ActiveGroup ag WHERE ag.GroupId IN (" + string.Join(", ", parameters.Select(p => "@" + p.Key)) + ")";
          foreach (object[] row in connection.Query(query, parameters))
          {
            cancelToken.ThrowIfCancellationRequested();
            long groupId = (long) row[0];
            long? parentGroupId = row[1] as long?;
            TimeSpan? firstTimeSpan = SourceDatabaseReader.GetTimeSpan(row[3]);
            TimeSpan? secondTimeSpan = SourceDatabaseReader.GetTimeSpan(row[4]);
            // Any nonzero byte counts as true.
            bool isFlagged = (byte) row[5] != 0;
            DateTime? firstDate = row[6] as DateTime?;
            DateTime? secondDate = row[7] as DateTime?;
            TimeSpan? firstDuration = SourceDatabaseReader.GetDuration(row[8]);
            TimeSpan? secondDuration = SourceDatabaseReader.GetDuration(row[9]);
            yield return new SourceGroup(groupId, parentGroupId, (string) row[2], firstTimeSpan, secondTimeSpan, isFlagged, firstDate, secondDate, firstDuration, secondDuration);
          }
        }
      }
    }

    /// <summary>
    /// groupNames are column names, not values. The selected columns must follow the same
    /// positional layout as in ReadActiveGroups.
    /// </summary>
    private IEnumerable<SourceGroup> ReadActiveGroupsByName(
      CancellationToken cancelToken,
      params string[] groupNames)
    {
      using (IDisposable disposable = (IDisposable) MutexHelper.CreateGlobalMutex((string) null, null))
      {
        using (SqlCeConnection connection = OpenConnection(cancelToken))
        {
          cancelToken.ThrowIfCancellationRequested();
          // There is no WHERE clause, so every ActiveGroup row is returned.
          string query = "SELECT " + string.Join(", ", groupNames.Select(name => "ag." + name)) + " From ActiveGroup ag";
          foreach (object[] row in connection.Query(query))
          {
            cancelToken.ThrowIfCancellationRequested();
            long groupId = (long) row[0];
            long? parentGroupId = row[1] as long?;
            TimeSpan? firstTimeSpan = SourceDatabaseReader.GetTimeSpan(row[3]);
            TimeSpan? secondTimeSpan = SourceDatabaseReader.GetTimeSpan(row[4]);
            bool isFlagged = (byte) row[5] != 0;
            DateTime? firstDate = row[6] as DateTime?;
            DateTime? secondDate = row[7] as DateTime?;
            TimeSpan? firstDuration = SourceDatabaseReader.GetDuration(row[8]);
            TimeSpan? secondDuration = SourceDatabaseReader.GetDuration(row[9]);
            yield return new SourceGroup(groupId, parentGroupId, (string) row[2], firstTimeSpan, secondTimeSpan, isFlagged, firstDate, secondDate, firstDuration, secondDuration);
          }
        }
      }
    }
  }
}
