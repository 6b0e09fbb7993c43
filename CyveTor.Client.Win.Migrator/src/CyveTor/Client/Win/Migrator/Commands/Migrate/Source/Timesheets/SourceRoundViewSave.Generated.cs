/*
 * Mutable rounding view setting: whether rounding is on, a precision, a RoundingOption from the
 * shared timesheet library and a flag against rounding to zero. Every value is a plain settable
 * field with no range checks.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
public class SourceRoundViewSave
{
private bool _enableRounding;
public bool EnableRounding { get { return _enableRounding; } set { _enableRounding = value; } }
private int _roundingPrecision;
public int RoundingPrecision { get { return _roundingPrecision; } set { _roundingPrecision = value; } }
private Oblatix.CyveTor.Shared.TimeSheet.RoundingOption _roundingOption;
public Oblatix.CyveTor.Shared.TimeSheet.RoundingOption RoundingOption { get { return _roundingOption; } set { _roundingOption = value; } }
private bool _neverRoundToZero;
public bool NeverRoundToZero { get { return _neverRoundToZero; } set { _neverRoundToZero = value; } }
}
}
