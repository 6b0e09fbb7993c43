/*
 * Reads data from a source database and writes it into target stores for the Windows client at
 * startup. The constructor takes the target stores by injection and builds two fields itself. The
 * first is the target SQL database, made from a connection string that joins a global setting with
 * a resolved path. The second is the source reader, made from the source path and password. The
 * private helpers each read one kind of data through that shared reader and fold it into a
 * DynamicSettings value passed by ref, so they depend on the constructor having built the reader
 * first.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;
using System.Linq;
using System.Threading;

internal partial class MigrationStartupService : IStartupService {

    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    /// <summary>
    /// Unlike the injected fields, this one is built in the constructor from the provider and the
    /// target connection string.
    /// </summary>
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly ISourceTagStore sourceTagStore;
    /// <summary>
    /// Shared by the Apply helpers below and assigned once in the constructor.
    /// </summary>
    private readonly SourceDatabaseReader sourceReader;
    private const double progressThreshold = 95d;

    public MigrationStartupService(MigrateConfiguration configuration,
        SqliteSqlDatabaseProvider sqlDatabaseProvider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase,
        GlobalAppSettings globalAppSettings,
        ProgressReport progressReport,
        StatisticsDatabase statisticsDatabase,
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        ISourceTagStore sourceTagStore) {

        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.timelineService = timelineService;
        this.changeLogEntityKeyIndex = changeLogEntityKeyIndexDatabase;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.sourceTagStore = sourceTagStore;

        // The connection string joins a value read from a snapshot of the global settings with the
        // path resolved from the configuration, and the factory then makes the database from the
        // provider and that string.
        sqlDatabase = SqlDatabaseFactory.Create(sqlDatabaseProvider, TargetConnectionStringBuilder.Build(SettingsConverter.GetSnapshot(globalAppSettings).Get<string>(StringTable.GetString(6135)), MigrationPathResolver.Resolve(configuration)));
        // The source reader opens the old database with the password given for it.
        this.sourceReader = SourceReaderFactory.Create(SourceDatabasePathProvider.GetPath(configuration), configuration.SourceDatabasePassword);
    }

    #region Private methods
    /// <summary>
    /// Assigns settings the value returned by DynamicSettingsUpdater.Set only when shortcuts were
    /// found; ref carries that new value back to the caller.
    /// </summary>
    private void ApplyTagShortcuts(ref DynamicSettings settings, CancellationToken cancellationToken) {
        // The command scope is disposed at the end of the block, even when the conversion throws
        // or the token cancels it.
        using (CommandFactory.Create(StringTable.GetString(6045), null)) {
            TagShortcut[] tagShortcuts = TagShortcutMapper.ConvertTagShortcuts(this.sourceReader, cancellationToken);
            // An empty result leaves settings untouched, so no empty shortcut list is ever
            // written.
            if (tagShortcuts.Any()) {
                settings = DynamicSettingsUpdater.Set(settings, StringTable.GetString(6028), tagShortcuts);
            }
        }
    }

    private void ApplyPinnedTags(ref DynamicSettings settings, CancellationToken cancellationToken) {
        using (CommandFactory.Create(StringTable.GetString(6071), null)) {
            PinnedTag[] pinnedTags = PinnedTagLoader.Load(this.sourceReader, cancellationToken);
            // Only null is skipped here, so an empty array is still written. This differs from the
            // shortcut helper above, which skips empty results.
            if (pinnedTags != null) {
                settings = DynamicSettingsUpdater.Set(settings, StringTable.GetString(6048), pinnedTags);
            }
        }
    }
    #endregion
}
