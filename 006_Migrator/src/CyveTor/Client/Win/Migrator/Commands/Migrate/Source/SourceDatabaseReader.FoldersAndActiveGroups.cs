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
    /// Iterator method: the mutex and connection are taken on the first MoveNext, held until
    /// enumeration ends or the enumerator is disposed, and released then, so callers should not
    /// leave it half-read.
    /// </summary>
    private IEnumerable<SourceFolder> ReadFolders(
      CancellationToken cancelToken,
      params string[] folderNames)
    {
      using (IDisposable disposable = (IDisposable) MutexHelper.CreateGlobalMutex((string) null, null))
      {
        using (SqlCeConnection connection = OpenConnection(cancelToken))
        {
          cancelToken.ThrowIfCancellationRequested();
          // The row mapping below reads by position, so folderNames must list the id, parent id,
          // name and a date column in that order. An empty list yields a query with no columns.
          string query = "SELECT " + string.Join(", ", ((IEnumerable<string>) folderNames).Select<string, string>((Func<string, string>) (column => "f." + column))) + " From Folder f ORDER BY FolderId";
          foreach (object[] objArray in connection.Query(query))
          {
            cancelToken.ThrowIfCancellationRequested();
            // A direct cast throws if the first column is DBNull; the "as" casts below turn DBNull
            // into null instead.
            long num = (long) objArray[0];
            long? nullable1 = objArray[1] as long?;
            DateTime? nullable2 = objArray[3] as DateTime?;
            // The name column is cast directly, so a DBNull name throws here.
            yield return new SourceFolder(num, nullable1, (string) objArray[2], nullable2);
          }
        }
      }
    }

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
          string query = "SELECT ag.* From ActiveGroup ag WHERE ag.GroupId IN (" + string.Join(", ", parameters.Select(p => "@" + p.Key)) + ")";
          foreach (object[] objArray in connection.Query(query, parameters))
          {
            // Checked per row so cancellation stops mid-read; the finally blocks still release the
            // connection and mutex.
            cancelToken.ThrowIfCancellationRequested();
            long num1 = (long) objArray[0];
            long? nullable1 = objArray[1] as long?;
            TimeSpan? nullable2 = SourceDatabaseReader.GetTimeSpan(objArray[3]);
            TimeSpan? timeSpan = SourceDatabaseReader.GetTimeSpan(objArray[4]);
            // This direct cast requires a non-null tinyint flag column; DBNull throws here.
            bool num2 = (byte) objArray[5] != (byte) 0;
            DateTime? nullable4 = objArray[6] as DateTime?;
            DateTime? nullable5 = objArray[7] as DateTime?;
            TimeSpan? duration = SourceDatabaseReader.GetDuration(objArray[8]);
            TimeSpan? nullable3 = SourceDatabaseReader.GetDuration(objArray[9]);
            yield return new SourceGroup(num1, nullable1, (string) objArray[2], nullable2, timeSpan, num2, nullable4, nullable5, duration, nullable3);
          }
        }
      }
    }

    private IEnumerable<SourceGroup> ReadActiveGroupsByName(
      CancellationToken cancelToken,
      params string[] groupNames)
    {
      using (IDisposable disposable = (IDisposable) MutexHelper.CreateGlobalMutex((string) null, null))
      {
        using (SqlCeConnection connection = OpenConnection(cancelToken))
        {
          cancelToken.ThrowIfCancellationRequested();
          // The caller's names must give at least ten columns in the order the indexes below
          // expect: id, parent, name, two time spans, flag, two dates and two durations.
          string query = "SELECT " + string.Join(", ", ((IEnumerable<string>) groupNames).Select<string, string>((Func<string, string>) (name => "ag." + name))) + " From ActiveGroup ag";
          foreach (object[] objArray in connection.Query(query))
          {
            cancelToken.ThrowIfCancellationRequested();
            long num1 = (long) objArray[0];
            long? nullable1 = objArray[1] as long?;
            TimeSpan? nullable2 = SourceDatabaseReader.GetTimeSpan(objArray[3]);
            TimeSpan? timeSpan = SourceDatabaseReader.GetTimeSpan(objArray[4]);
            bool num2 = (byte) objArray[5] != (byte) 0;
            DateTime? nullable4 = objArray[6] as DateTime?;
            DateTime? nullable5 = objArray[7] as DateTime?;
            TimeSpan? duration = SourceDatabaseReader.GetDuration(objArray[8]);
            TimeSpan? nullable3 = SourceDatabaseReader.GetDuration(objArray[9]);
            yield return new SourceGroup(num1, nullable1, (string) objArray[2], nullable2, timeSpan, num2, nullable4, nullable5, duration, nullable3);
          }
        }
      }
    }
  }
}
