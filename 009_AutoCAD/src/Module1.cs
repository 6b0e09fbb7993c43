/// <summary>
/// Declares no members.
/// </summary>
internal class Module1
{
}
