using System;

/// <summary>
/// Two values, read as Item1 and Item2.
/// </summary>
internal class Pair<T1, T2> : Tuple<T1, T2>
{
    public Pair(T1 item1, T2 item2) : base(item1, item2)
    {
    }
}

/// <summary>
/// Three values, read as Item1, Item2 and Item3.
/// </summary>
internal class Triple<T1, T2, T3> : Tuple<T1, T2, T3>
{
    public Triple(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3)
    {
    }
}
