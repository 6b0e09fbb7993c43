/*
 * Mutable column view setting with two flags and an array of column type codes; each property has
 * a public setter, so instances can be filled after construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
public class SourceColumnsViewSave
{
private bool _includeComments;
public bool IncludeComments { get { return _includeComments; } set { _includeComments = value; } }
private bool _hideZeroResultColumns;
public bool HideZeroResultColumns { get { return _hideZeroResultColumns; } set { _hideZeroResultColumns = value; } }
private int[] _columnTypes;
public int[] ColumnTypes { get { return _columnTypes; } set { _columnTypes = value; } }
}
}
