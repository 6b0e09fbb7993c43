namespace Shared.Storage.TimelineEntities
{
	/// <summary>
	/// Registered by TimelineEntitiesModule; nothing in these sources calls it.
	/// </summary>
	public class FolderService
	{
	}
}
