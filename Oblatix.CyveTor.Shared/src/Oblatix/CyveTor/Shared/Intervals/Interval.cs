namespace Oblatix.CyveTor.Shared.Intervals
{
    /// <summary>
    /// A range of values; the sources name it only as a type.
    /// </summary>
    public class Interval<T>
    {
    }
}
