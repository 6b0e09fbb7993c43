namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
/// <summary>
/// Mutable date-range view setting; Since and To are plain ints with no ordering enforced between
/// them.
/// </summary>
public class SourceDateRangeViewSave
{
private SourceDateRangeType _dateRangeType;
public SourceDateRangeType DateRangeType { get { return _dateRangeType; } set { _dateRangeType = value; } }
private int _from;
public int Since { get { return _from; } set { _from = value; } }
private int _to;
public int To { get { return _to; } set { _to = value; } }
}
}
