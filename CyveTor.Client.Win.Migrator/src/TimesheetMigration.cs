/*
 * Converts timesheets from the source database into target Timesheet records. ConvertTimesheets
 * maps each source timesheet through Migrate, which copies the date range, timeline selection,
 * grouping, ordering and naming fields. GetFormula rewrites the saved date formula entry by entry
 * against the timeline maps in MigrationInfo, and leaves out entries it cannot translate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using Shared.Storage.Timesheets;
using Autofac;
using System;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

internal static class TimesheetMigration
{
    /// <summary>
    /// Output keeps source order; MigrationInfo must already hold the migrated timelines and
    /// timeline names, because the formula step only looks them up.
    /// </summary>
    public static Timesheet[] ConvertTimesheets(SourceDatabaseReader source, MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        return source.GetTimesheets(cancellationToken).
            Select(x => x.Migrate(migrationInfo))
            .ToArray();
    }

    private static Timesheet Migrate(this SourceTimeSheet source, MigrationInfo migrationInfo)
    {
        var conversion = new Timesheet();

        var dateRangeViewSave = source.DateRangeViewSave;

        // The nullable cast lets a missing date range view fall through to -1 below instead of
        // throwing.
        SourceDateRangeType? dateRangeType = dateRangeViewSave == null ? null : (SourceDateRangeType?)dateRangeViewSave.DateRangeType;
        conversion.DateRangeType = (int?)dateRangeType ?? -1;

        // Both dates are null rather than empty when no date range view was saved.
        conversion.SinceDate = source.DateRangeViewSave?.Since.ToString();

        conversion.ToDate = source.DateRangeViewSave?.To.ToString();

        conversion.RoundNearest = source.RoundNearest;
        conversion.IncludeAllTimelines = source.TimelinesViewSave.IncludeAllTimelines;
        conversion.ExcludeSelectedTimelines = source.TimelinesViewSave.ExcludeSelectedTimelines;
        // Timeline entries are stored as one comma-joined string, so entries 3 and 7 give "3,7".
        conversion.TimelineIds = string.Join(",", source.TimelinesViewSave.Timelines);

        // The joined result can hold fewer entries than the source, because untranslatable entries
        // are skipped.
        conversion.DateRangeViewSelectedDateFormula = string.Join(",", GetFormula(source.FormulaViewSave.SelectedDateFormula, migrationInfo));

        conversion.ShowOnlySelectedLeafRows = source.DataSelection.ShowOnlySelectedLeafRows;
        conversion.MergeDifferentTimelineTypes = source.DataSelection.MergeDifferentTimelineTypes;
        conversion.GroupBy = source.DataSelection.GroupBy;
        conversion.TimeScale = source.DataSelection.TimeScale;

        conversion.OrderByColumnIdentifier = source.OrderByColumnIdentifier;
        // The source stores a descending flag and the target an ascending one, so the value is
        // inverted.
        conversion.OrderByAscending = !source.OrderByDescending;

        conversion.Name = source.Name;
        conversion.Description = source.Description;
        conversion.IsDefault = false;

        return conversion;
    }

    /// <summary>
    /// Lazily yields at most one token per entry, in order; the id translation runs only when the
    /// name translation fails.
    /// </summary>
    static IEnumerable<string> GetFormula(string[] formula, MigrationInfo migrationInfo)
    {
        for (var i = 0; i < formula.Length; i++)
        {
            var shortFormula = formula[i];

            string migratedFormula;

            if (TryGetTimelineNameFormula(shortFormula, migrationInfo, out migratedFormula))
            {
                yield return migratedFormula;
                continue;
            }

            if (TryGetTimelineIdFormula(shortFormula, migrationInfo, out migratedFormula))
                yield return migratedFormula;
        }
    }

    /// <summary>
    /// Takes entries of three dash-separated parts whose first part is a key in
    /// MigratedTimelineNames, and ignores the third part. For "12-Work-x", with 12 mapped to
    /// "Projects" and no timeline named "Work", it builds TimelineId + "Projects" + Separator +
    /// "Work". If a timeline named "Work" exists, it returns false; the id attempt then cannot
    /// parse the whole entry as an int, so the entry is dropped.
    /// </summary>
    private static bool TryGetTimelineNameFormula(string shortFormula, MigrationInfo migrationInfo, out string formula)
    {
        formula = null;

        if (!Enumerable.Contains(shortFormula, '-'))
            return false;

        var split = shortFormula.Split('-');

        // A name containing a dash splits into more than three parts and fails this check.
        if (split.Length != 3)
            return false;

        if (!int.TryParse(split[0], out var timelineNameId))
            return false;

        if (!migrationInfo.MigratedTimelineNames.TryGetValue(timelineNameId, out var migratedTimelineName))
            return false;

        var timelineName = split[1];

        formula = timelineName;

        if (migrationInfo.Timelines.Values.Any(x => x.Name == timelineName))
            return false;

        formula = string.Concat(FormulaService.TimelineId, migratedTimelineName, FormulaService.Separator, formula);
        return true;
    }

    /// <summary>
    /// The whole entry must be an integer key of Timelines. The token uses BackupId for key
    /// timelines, Name for named ones and Id for any other type.
    /// </summary>
    private static bool TryGetTimelineIdFormula(string shortFormula, MigrationInfo migrationInfo, out string formula)
    {
        formula = null;

        if (!int.TryParse(shortFormula, out var timelineId))
            return false;

        if (!migrationInfo.Timelines.ContainsKey(timelineId))
            return false;

        var timeline = migrationInfo.Timelines[timelineId];

        if (timeline.Type == FormulaService.KeyTimelineType)
        {
            formula = string.Concat(FormulaService.TimelineKey, timeline.BackupId);
            return true;
        }

        if (timeline.Type == FormulaService.NamedTimelineType)
        {
            formula = string.Concat(FormulaService.TimelineName, timeline.Name);
            return true;
        }

        formula = string.Concat(FormulaService.TimelineId, timeline.Id);
        return true;
    }
}
