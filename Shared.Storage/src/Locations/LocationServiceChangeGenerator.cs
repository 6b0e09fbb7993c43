namespace Shared.Storage.Locations
{
	/// <summary>
	/// Registered by TimelineEntitiesModule; nothing in these sources calls it.
	/// </summary>
	public class LocationServiceChangeGenerator
	{
	}
}
