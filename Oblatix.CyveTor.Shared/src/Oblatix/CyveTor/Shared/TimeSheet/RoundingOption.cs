namespace Oblatix.CyveTor.Shared.TimeSheet
{
    /// <summary>
    /// How times are rounded to the rounding precision; stored by number.
    /// </summary>
    public enum RoundingOption
    {
        Nearest,
        Up,
        Down
    }
}
