/*
 * Copies data from a shared source reader into the new stores, in a fixed order: timesheets,
 * statistics groups, last-active tag state, then recent searches. Each import step opens an
 * indented log scope, reads or converts its data synchronously from sourceReader, then awaits the
 * saves one item at a time. Steps run one after another, and an exception from any read or save
 * leaves MigrateAsync and skips the steps after it.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Oblatix.CyveTor.Shared.Logging;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Only the timesheet and recent-search steps use migrationInfo; the others read from
    /// sourceReader alone.
    /// </summary>
    private async Task MigrateAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await ImportTimesheetsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await ImportStatisticsGroupsAsync(cancellationToken).ConfigureAwait(false);
        await ImportLastActiveTagsAsync(cancellationToken).ConfigureAwait(false);
        await ImportRecentSearchesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    private async Task ImportStatisticsGroupsAsync(CancellationToken cancellationToken)
    {
        // The using block disposes the indent scope when the block exits, including when a save
        // throws.
        using (Logger.CreateIndentLog(nameof(ImportStatisticsGroupsAsync), null))
        {
            Logger.Log("Reports");

            // The whole array is read before any save, and groups are saved in array order; an
            // empty array saves nothing.
            StatisticsGroupDto[] statisticsGroups = StatisticsMigrator.ReadStatisticsGroups(sourceReader, cancellationToken);
            foreach (var statisticsGroup in statisticsGroups)
                await statisticsDatabase.SaveAsync(statisticsGroup, cancellationToken)
                    .ConfigureAwait(false);
        }
    }

    private async Task ImportTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (Logger.CreateIndentLog(nameof(ImportTimesheetsAsync), null))
        {
            Logger.Log("Timesheets");

            // Conversion finishes for all timesheets before the first save, so a conversion
            // failure writes no timesheets.
            Timesheet[] timesheets = TimesheetMigration.ConvertTimesheets(sourceReader, migrationInfo, cancellationToken);
            foreach (var timesheet in timesheets)
                await timesheetDatabase.SaveTimesheetAsync(timesheet, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task ImportLastActiveTagsAsync(CancellationToken cancellationToken)
    {
        using (Logger.CreateIndentLog(nameof(ImportLastActiveTagsAsync), null))
        {
            Logger.Log("Last active tags");

            // Each of the four values is converted and written independently, and only when the
            // converter returns non-null, so absent source state leaves that target value
            // unchanged.
            LastActiveTagController lastActiveTag = LastActiveTagConverter.Convert(sourceReader.GetLastActiveTagController(cancellationToken));
            if (lastActiveTag != null)
                await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTag, cancellationToken)
                    .ConfigureAwait(false);

            LastStopwatchTag lastStopwatchTag = LastActiveTagConverter.Convert(sourceReader.GetLastStopwatchTag(cancellationToken));
            if (lastStopwatchTag != null)
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastStopwatchTag, cancellationToken)
                    .ConfigureAwait(false);

            LastTimerDurations lastTimerDurations = LastActiveTagConverter.Convert(sourceReader.GetLastTimerDurations(cancellationToken));
            if (lastTimerDurations != null)
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastTimerDurations, cancellationToken)
                    .ConfigureAwait(false);

            LastPomodoroTag lastPomodoroTag = LastActiveTagConverter.Convert(sourceReader.GetLastPomodoroTag(cancellationToken));
            if (lastPomodoroTag != null)
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastPomodoroTag, cancellationToken)
                    .ConfigureAwait(false);
        }
    }
}
