/// <summary>
/// Holds two strings as a pair: a name and its value (an environment document, the recorded source database).
/// </summary>
internal class StringPair
{
    public string FirstValue { get; set; }
    public string SecondValue { get; set; }
}
