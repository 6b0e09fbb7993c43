using System;
using System.Data;
using System.Linq;
using System.Threading;
using Shared.Storage;
using Shared.Storage.Reporting.CategoryReporting;
using Shared.Storage.Reporting.UserReporting;
using Shared.Storage.Users;
using Shared.Storage.Users.Caching;
using Xunit;

namespace CyveTor.Tests.Reporting
{
    public class CategoryAndUserReportTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public void CategoriesAreSavedUpdatedAndAStaleSaveIsRefused()
        {
            using (var host = new ReportingHost())
            {
                var categories = host.Reports.CategoryReportDatabase;
                var category = new ReportCategory { CategoryId = 1, Name = "Work", Timestamp = new RandomSequence(1, 1) };
                var group = new ReportCategoryGroup { CategoryGroupId = "cg", ReportGroupType = 1, KeyHash = "h", Key = "Word", CategoryId = 1, Timestamp = new RandomSequence(1, 1) };
                // A null previous timestamp creates the report.
                var first = categories.UpdateReportAsync(new CategoryReportUpdate(null, new[] { category }, new ReportCategory[0], new int[0],
                    new[] { group }, new ReportCategoryGroup[0], new string[0]), None).Result;

                category.Name = "Job";
                // The update must pass the timestamp returned by the previous save.
                var second = categories.UpdateReportAsync(new CategoryReportUpdate(first, new ReportCategory[0], new[] { category }, new int[0],
                    new ReportCategoryGroup[0], new ReportCategoryGroup[0], new string[0]), None).Result;

                Assert.Equal("Job", categories.GetCategoriesAsync(None).Result.Single().Name);
                Assert.Equal("Word", categories.GetCategoryGroupsAsync(None).Result.Single().Key);
                Assert.Equal(second, categories.GetReportTimestampAsync(None).Result);
                // After the second save, the first timestamp is stale and the delete is refused.
                Assert.IsType<DBConcurrencyException>(Assert.Throws<AggregateException>(() => categories.DeleteReportAsync(first, None).Wait()).InnerException);
                categories.DeleteReportAsync(second, None).Wait();
                Assert.Empty(categories.GetCategoriesAsync(None).Result);
            }
        }

        [Fact]
        public void TheUserReportFollowsTheUserCache()
        {
            using (var host = new ReportingHost())
            {
                var cache = new UserCache();
                var updater = new UserReportUpdater(host.Reports.UserReportDatabase, cache);
                // The version goes into the timestamp, so a higher version marks the user as
                // changed.
                ServerUser User(int id, string name, int version) => new ServerUser { UserId = id, UserKey = "k" + id, Username = name, Name = name, Timestamp = new RandomSequence(version, 1) };

                cache.Users = new[] { User(1, "ann", 1), User(2, "bob", 1) };
                updater.UpdateAsync(None).Wait();
                // Bob is left out and Ann is renamed; the update removes Bob and replaces Ann's
                // name.
                cache.Users = new[] { User(1, "anne", 2) };
                updater.UpdateAsync(None).Wait();

                var users = host.Reports.UserReportDatabase.GetUsersAsync(None).Result;
                Assert.Equal(new[] { "anne" }, users.Select(u => u.DisplayName));

                updater.DeleteAsync(None).Wait();
                // Deleting the report also clears its timestamp to null.
                Assert.Null(host.Reports.UserReportDatabase.GetReportTimestampAsync(None).Result);
                Assert.Empty(host.Reports.UserReportDatabase.GetUsersAsync(None).Result);
            }
        }
    }
}
