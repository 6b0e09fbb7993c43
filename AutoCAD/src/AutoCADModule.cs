/// <summary>
/// Declares no members.
/// </summary>
internal class AutoCADModule
{
}
