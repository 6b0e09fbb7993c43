/*
 * Reads per-tag activity statistics from the source database. Each method runs a grouping SQL
 * query over Activity joined to Tag and, where one exists, a category linked to that tag. Each
 * opens its own connection inside a named command scope and lazily yields one object per result
 * row. Because the methods are iterators, nothing runs until enumeration starts, and the
 * connection stays open until enumeration finishes or the enumerator is disposed. Cancellation is
 * checked before opening and again before each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {

        /// <summary>
        /// Yields one entry per tag and category pair, with the earliest and latest activity
        /// timestamps. For TrackableType 1, 2 or 3 both bounds use EndTimeStamp; other types use
        /// StartTimeStamp. The category is empty unless a linked category exists and the link is
        /// marked primary. The category row chosen is the one with the greatest TrackableDate not
        /// later than the link's TrackableDate.
        /// </summary>
        public IEnumerable<SourceDbGroupStatisticsGroup> ReadGroupStatisticsGroups(CancellationToken cancellationToken)
        {
            // Duration is in minutes: the julianday difference in days times 1440, so a 90-minute
            // activity gives 0.0625 × 1440 = 90. The outer query regroups by the same keys, so its
            // sums match the inner ones. Here Duration only orders the rows.
            string sql = @"
                SELECT Tag, Category, SUM(duration) AS Duration, MAX(EndTimeStamp) as LatestDate, MIN(FirstTimeStamp) as FirstDate
                FROM 
                    (
                        SELECT 
                            t.Id AS Tag
                            , CASE WHEN c.Name IS NULL THEN '' ELSE CASE WHEN tc.[Primary] = 1 THEN c.Name ELSE '' END END AS Category
                            , MAX(case when TrackableType in (1, 2, 3) then ta.EndTimeStamp else ta.StartTimeStamp end) as 'EndTimeStamp' -- todo
                            , MIN(case when TrackableType in (1, 2, 3) then ta.EndTimeStamp else ta.StartTimeStamp end) as 'FirstTimeStamp'
                            , SUM((julianday(datetime(EndTimeStamp))-julianday(datetime(StartTimeStamp)))*1440.0) AS Duration
                        FROM Activity ta 
                        INNER JOIN Tag t ON ta.TagId = t.Id 
                        LEFT JOIN TagCategory tc ON t.Id = tc.TagId 
                        LEFT JOIN Category c ON tc.CategoryId = c.Id AND c.TrackableDate = (SELECT Max(c2.TrackableDate) FROM Category c2 WHERE c2.Id = c.Id AND c2.TrackableDate <= tc.TrackableDate)
                        GROUP BY Tag, Category 
                    ) 
                GROUP BY Tag, Category ORDER BY Duration DESC, Tag, Category";
            cancellationToken.ThrowIfCancellationRequested();
            // The using blocks dispose in reverse order, so the connection closes before the scope
            // ends.
            using (CommandFactory.Create("GroupStatisticsReadScope", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                foreach (object[] row in connection.Query(sql))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Columns are read by position, so row[4] (FirstDate) and row[3] (LatestDate)
                    // must stay in step with the SELECT list order.
                    yield return new SourceDbGroupStatisticsGroup
                    {
                        TagName = Convert.ToString(row[0]),
                        CategoryName = Convert.ToString(row[1]),
                        FirstDate = Convert.ToDateTime(row[4]),
                        LatestDate = Convert.ToDateTime(row[3])
                    };
                }
            }
        }

        /// <summary>
        /// Yields the total minutes per tag and category pair, sorted longest first. Only the tag
        /// and duration are mapped, so a tag linked to several categories produces several rows
        /// with the same TagName.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> ReadGroupStatistics(CancellationToken cancellationToken)
        {
            string sql = @"
                SELECT Tag, Category, SUM(duration) AS Duration
                FROM 
                    (
                        SELECT 
                            t.Id AS Tag
                            , CASE WHEN c.Name IS NULL THEN '' ELSE CASE WHEN tc.[Primary] = 1 THEN c.Name ELSE '' END END AS Category
                            , SUM((julianday(datetime(EndTimeStamp))-julianday(datetime(StartTimeStamp)))*1440.0) AS Duration
                        FROM Activity ta 
                        INNER JOIN Tag t ON ta.TagId = t.Id 
                        LEFT JOIN TagCategory tc ON t.Id = tc.TagId 
                        LEFT JOIN Category c ON tc.CategoryId = c.Id AND c.TrackableDate = (SELECT Max(c2.TrackableDate) FROM Category c2 WHERE c2.Id = c.Id AND c2.TrackableDate <= tc.TrackableDate)
                        GROUP BY Tag, Category 
                    ) 
                GROUP BY Tag, Category ORDER BY Duration DESC, Tag, Category";
            cancellationToken.ThrowIfCancellationRequested();
            using (CommandFactory.Create("StatisticsReadScope", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // The rows arrive already ordered by descending Duration, then by Tag and
                // Category, and are yielded in that order.
                foreach (object[] row in connection.Query(sql))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // row[2] is the summed duration in minutes from the outer query.
                    yield return new SourceDbGroupStatistics
                    {
                        TagName = Convert.ToString(row[0]),
                        Duration = Convert.ToDouble(row[2], null)
                    };
                }
            }
        }


        /// <summary>
        /// Yields at most three tag and category pairs with the largest total minutes. Ties are
        /// broken by tag and then by category, and an empty database yields nothing. LatestDate
        /// here is the plain maximum EndTimeStamp, with no TrackableType distinction. The selected
        /// Device column is not mapped.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> ReadTopStatistics(CancellationToken cancellationToken)
        {
            string sql = @"
                SELECT Tag, Category, SUM(Duration) AS Duration, MAX(EndTimeStamp) as LatestDate, Device
                FROM 
                    (
                        SELECT
                             t.Id AS Tag
                            , CASE WHEN c.Name IS NULL THEN '' ELSE CASE WHEN tc.[Primary] = 1 THEN c.Name ELSE '' END END AS Category
                            , MAX(ta.EndTimeStamp) AS EndTimeStamp
                            , SUM((julianday(datetime(EndTimeStamp))-julianday(datetime(StartTimeStamp)))*1440.0) AS Duration
                            , ta.Revision AS Device
                        FROM Activity ta
                        INNER JOIN Tag t ON ta.TagId = t.Id 
                        LEFT JOIN TagCategory tc ON t.Id = tc.TagId
                        LEFT JOIN Category c ON tc.CategoryId = c.Id AND c.TrackableDate = (SELECT Max(c2.TrackableDate) FROM Category c2 WHERE c2.Id = c.Id AND c2.TrackableDate <= tc.TrackableDate)
                        GROUP BY Tag, Category
                    ) 
                GROUP BY Tag, Category ORDER BY Duration DESC, Tag, Category LIMIT 3";

            cancellationToken.ThrowIfCancellationRequested();
            // Shares its scope name with ReadGroupStatistics, while ReadGroupStatisticsGroups uses
            // a separate one.
            using (CommandFactory.Create("StatisticsReadScope", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                foreach (object[] row in connection.Query(sql))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // CategoryName comes from row[1], which is empty when the pair has no primary
                    // category.
                    yield return new SourceDbTopStatistics
                    {
                        TagName = Convert.ToString(row[0]),
                        CategoryName = Convert.ToString(row[1]),
                        Duration = Convert.ToDouble(row[2], null),
                        LatestDate = Convert.ToDateTime(row[3])
                    };
                }
            }
        }
    }
}
