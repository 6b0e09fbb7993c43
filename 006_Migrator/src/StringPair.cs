/// <summary>
/// Holds two strings as a pair; the names say nothing about their meaning.
/// </summary>
internal class StringPair
{
    public string FirstValue { get; set; }
    public string SecondValue { get; set; }
}
