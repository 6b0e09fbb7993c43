/*
 * Keeps the stored user report in step with the in-memory user cache by sending only the
 * differences. It remembers the report timestamp and the users it last wrote, and checks them
 * against the database when the timestamp is unknown or a minute has passed since the last check.
 * Each UpdateAsync compares the cache with the remembered users, builds create, update and delete
 * lists, and submits them with the remembered timestamp. On any failure both are cleared, so the
 * next call reloads from the database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Shared.Storage.Users;
using Shared.Storage.Users.Caching;

namespace Shared.Storage.Reporting.UserReporting
{
    public class UserReportUpdater
    {
        private readonly IUserReportDatabase _userReportDatabase;
        private readonly UserCache _userCache;
        /// <summary>
        /// Null means no report is known; the next UpdateAsync then reloads from the database, or
        /// creates a new report if none exists.
        /// </summary>
        private RandomSequence _reportTimestamp;
        private Dictionary<int, ReportUser> _reportUserCache;
        private readonly Stopwatch _reportRefreshStopwatch;

        public UserReportUpdater(IUserReportDatabase userReportDatabase, UserCache userCache)
        {
            _userReportDatabase = userReportDatabase;
            _userCache = userCache;
            _reportUserCache = new Dictionary<int, ReportUser>();
            _reportRefreshStopwatch = Stopwatch.StartNew();
        }

        public async Task UpdateAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserReportUpdater.Update"))
            {
                var users = _userCache.Users;
                if (_reportTimestamp == null || _reportRefreshStopwatch.Elapsed > TimeSpan.FromMinutes(1))
                {
                    await RefreshReportTimestampFromDbAsync(cancellationToken).ConfigureAwait(false);
                }
                
                // Equal counts plus every user matching its cached timestamp mean the two sets
                // coincide, so nothing is written.
                if (_reportTimestamp != null && users.Length == _reportUserCache.Count && users.All(u => object.Equals(u.Timestamp, _reportUserCache.GetValueOrDefault(u.UserId)?.Timestamp)))
                {
                    return;
                }

                // Example: cache {1: a, 2: b} and users [1: a, 2: c, 3: d] give create [3], update
                // [2] and no deletes.
                var createUsers = users.Where(u => !_reportUserCache.ContainsKey(u.UserId)).Select(CreateReportUser).ToArray();
                var updateUsers = users.Select(u => new { User = u, ReportUser = _reportUserCache.GetValueOrDefault(u.UserId) }).Where(x => x.ReportUser != null && !object.Equals(x.ReportUser.Timestamp, x.User.Timestamp)).Select(x => CreateReportUser(x.User)).ToArray();
                // Deletes come from the same snapshot as creates and updates.
                var deleteUsers = _reportUserCache.Values.Where(u1 => users.All(u2 => u2.UserId != u1.UserId)).Select(u => u.UserId).ToArray();

                var update = new UserReportUpdate(_reportTimestamp, createUsers, updateUsers, deleteUsers);
                try
                {
                    _reportTimestamp = await _userReportDatabase.UpdateReportAsync(update, cancellationToken).ConfigureAwait(false);
                    // The cache is rebuilt from the same snapshot that produced the update, not
                    // from any later cache contents.
                    _reportUserCache = users.Select(CreateReportUser).ToDictionary(u => u.UserId);
                }
                catch (Exception)
                {
                    // Forgetting both forces the next call to reload from the database rather than
                    // resend against a stale timestamp.
                    _reportTimestamp = null;
                    _reportUserCache = new Dictionary<int, ReportUser>();
                    throw;
                }
            }
        }

        public async Task DeleteAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("EnvironmentReportUpdater.Delete"))
            {
                // Reads the timestamp fresh rather than using the remembered one;
                // DeleteReportAsync throws if the report changed in between.
                var reportTimestamp = await _userReportDatabase.GetReportTimestampAsync(cancellationToken).ConfigureAwait(false);
                if (reportTimestamp == null)
                {
                    return;
                }
                await _userReportDatabase.DeleteReportAsync(reportTimestamp, cancellationToken).ConfigureAwait(false);
                _reportTimestamp = null;
                _reportUserCache = new Dictionary<int, ReportUser>();
            }
        }

        public void ClearCache()
        {
            // Only the timestamp is dropped; the next refresh then sees a difference whenever a
            // report exists and reloads its users too.
            _reportTimestamp = null;
        }

        private async Task RefreshReportTimestampFromDbAsync(CancellationToken cancellationToken)
        {
            var reportTimestamp = await _userReportDatabase.GetReportTimestampAsync(cancellationToken).ConfigureAwait(false);
            // Users are reloaded only when the stored timestamp differs from the remembered one;
            // the timer restarts either way.
            if (!Equals(reportTimestamp, _reportTimestamp))
            {
                _reportTimestamp = reportTimestamp;
                _reportUserCache = _reportTimestamp == null ? new Dictionary<int, ReportUser>() : (await _userReportDatabase.GetUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(u => u.UserId);
            }
            _reportRefreshStopwatch.Restart();
        }

        private ReportUser CreateReportUser(ServerUser user)
        {
            return new ReportUser
            {
                UserId = user.UserId,
                Key = user.UserKey,
                Username = user.Username,
                DisplayName = user.DisplayName ?? user.Name,
                Name = user.Name,
                UpdatedUtcTime = user.UpdatedUtcTime,
                Timestamp = user.Timestamp,
                Other = new Dictionary<string, string>()
            };
        }
    }
}
