namespace Shared.Storage.Users.Caching
{
	/// <summary>
	/// The users last read from the server; the synchronization replaces the array as a whole.
	/// </summary>
	public class UserCache
	{
		public ServerUser[] Users { get; set; } = new ServerUser[0];
	}
}
