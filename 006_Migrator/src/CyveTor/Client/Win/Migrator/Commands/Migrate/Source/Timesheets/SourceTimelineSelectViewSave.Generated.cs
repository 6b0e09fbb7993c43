namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
/// <summary>
/// Selected timelines are held as strings, and the array is null until assigned.
/// </summary>
public class SourceTimelineSelectViewSave
{
private string[] _selectedTimelines;
public string[] SelectedTimelines { get { return _selectedTimelines; } set { _selectedTimelines = value; } }
}
}
