using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentCaching;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace CyveTor.Tests.Reporting
{
    /// <summary>
    /// The host's part: a data folder, the SQLite storage found by its attribute, the services the
    /// host hands in, and the databases brought to their newest version.
    /// </summary>
    public sealed class ReportingHost : IDisposable
    {
        public string DataPath { get; }

        public IContainer Container { get; }

        public IActivityReportDatabase Reports => Container.Resolve<IActivityReportDatabase>();

        /// <summary>
        /// True only when the host created the folder itself. Only then does Dispose delete it.
        /// </summary>
        private readonly bool _ownsDataPath;

        /// <summary>
        /// Without a data path the host makes a new folder and deletes it when disposed.
        /// </summary>
        public ReportingHost(string dataPath = null, Action<ContainerBuilder> register = null)
        {
            _ownsDataPath = dataPath == null;
            DataPath = dataPath ?? NewDataPath();
            Directory.CreateDirectory(DataPath);

            var builder = new ContainerBuilder();
            // The only setting is the data path. Every other key reads as its default.
            builder.RegisterInstance<IGlobalAppSettingsSnapshot>(new Settings(DataPath));
            // Registers the SQLite database services that the assembly marks with the attribute.
            DatabaseServiceProviderAttribute.RegisterServices(builder, typeof(SqliteActivityReportDatabaseServiceProvider).Assembly, "SQLite");
            // A single instance that serves both as itself and as the observer of report saves.
            builder.RegisterType<ReportService>().AsSelf().As<IObserver<ReportSaved>>().SingleInstance();
            // Reports are cached by their report id as a string.
            builder.Register(c => new TimestampedDocumentWithAgeCache<SqlReport>(r => r.ReportId.ToString())).SingleInstance();
            builder.RegisterType<SqlActivityReportCache>().SingleInstance();
            builder.RegisterType<CommonReportingQueries>().SingleInstance();
            // Runs after the host's own registrations. With Autofac the last registration of a
            // service wins, so a test can replace any of the defaults.
            register?.Invoke(builder);
            Container = builder.Build();
            // Every database is brought to its newest version before a test can use it.
            Container.Resolve<DatabaseUpdater>().UpdateDatabases();
        }

        /// <summary>
        /// The values of a query on the reports database.
        /// </summary>
        public object[][] Query(string sql)
        {
            // Opens a connection to the activity report database, not to any other database.
            var database = Container.Resolve<ISqlDatabaseProvider>().GetDatabase(Container.Resolve<SqliteActivityReportDatabaseProvider>().ConnectionInfo);
            using (var connection = database.OpenConnectionAsync(CancellationToken.None).Result)
                return connection.EnumerateValues(sql).ToArray();
        }

        /// <summary>
        /// The key also serves as the name, and the key hash is built from it. Group 5, for
        /// example, gets change id (5, 1).
        /// </summary>
        public static ReportGroup Group(int id, string key, byte type = 1, bool? billable = null) => new ReportGroup
        {
            GroupId = id, ReportGroupType = type, Key = key, KeyHash = ReportHelper.CreateKeyHash(key), Name = key, IsBillable = billable,
            CurrentChangeId = new RandomSequence(id, 1),
        };

        /// <summary>
        /// Both times are fixed at a +01:00 offset. The change id is offset by 100, so activity 3
        /// gets (103, 1).
        /// </summary>
        public static ActivityReportActivity Activity(int id, int groupId, DateTime start, DateTime end) => new ActivityReportActivity
        {
            ActivityId = id, Name = "a" + id, GroupId = groupId, IsActive = true,
            StartTime = new DateTimeOffset(start, TimeSpan.FromHours(1)), EndTime = new DateTimeOffset(end, TimeSpan.FromHours(1)),
            CurrentChangeId = new RandomSequence(100 + id, 1),
        };

        /// <summary>
        /// A first save of the report of a timeline: its groups and activities.
        /// </summary>
        public static ActivityReportUpdate NewReport(string publishKey, ReportGroup[] groups, params ActivityReportActivity[] activities)
        {
            // The timeline key is "t-" followed by the publish key. The tests build their
            // timelines with that same key.
            var update = new ActivityReportUpdate
            {
                ReportUpdate = new ReportUpdate
                {
                    SubscriptionKey = "s", TimelineKey = "t-" + publishKey, TimelinePublishKey = publishKey, SubscriptionPosition = new RandomSequence(1, 7),
                    CreateGroups = groups,
                },
                CreateActivities = activities,
            };
            // Each created group is also put into the entity cache under its id. If two groups
            // share an id, the last one is kept.
            groups.Each(g => update.ReportUpdate.EntityCache.GroupCache[g.GroupId] = g);
            return update;
        }

        /// <summary>
        /// Every call gives a new, unique folder under the temp path.
        /// </summary>
        public static string NewDataPath() => Path.Combine(Path.GetTempPath(), "reporting-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The container goes first. Clearing the SQLite pools then closes pooled connections,
            // so the database files can be deleted. A folder that still cannot be deleted is left
            // behind.
            Container.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (_ownsDataPath)
                try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        private class Settings : IGlobalAppSettingsSnapshot
        {
            public Settings(string dataPath) => TimelineDataPath = dataPath;

            public string TimelineDataPath { get; }

            /// <summary>
            /// Returns the default for every key.
            /// </summary>
            public T Get<T>(string key) => default(T);
        }
    }
}
