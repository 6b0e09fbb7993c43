/*
 * Mutable timeline selection setting holding two flags and an array of timeline strings. The
 * Timelines property reads and writes the _selectedTimelines field, so the two names differ.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
public class SourceTimelineSelectViewSave
{
private bool _includeAllTimelines;
public bool IncludeAllTimelines { get { return _includeAllTimelines; } set { _includeAllTimelines = value; } }
private bool _excludeSelectedTimelines;
public bool ExcludeSelectedTimelines { get { return _excludeSelectedTimelines; } set { _excludeSelectedTimelines = value; } }
private string[] _selectedTimelines;
public string[] Timelines { get { return _selectedTimelines; } set { _selectedTimelines = value; } }
}
}
