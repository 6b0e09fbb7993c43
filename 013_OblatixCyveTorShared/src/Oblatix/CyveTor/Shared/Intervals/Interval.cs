namespace Oblatix.CyveTor.Shared.Intervals
{
    /// <summary>
    /// A range of values, both ends included.
    /// </summary>
    public class Interval<T>
    {
        public T From { get; }

        public T To { get; }

        public Interval(T from, T to)
        {
            From = from;
            To = to;
        }
    }
}
