namespace Shared.Storage.Tagging
{
	/// <summary>
	/// Registered by TimelineEntitiesModule; nothing in these sources calls it.
	/// </summary>
	public class TagServiceChangeGenerator
	{
	}
}
