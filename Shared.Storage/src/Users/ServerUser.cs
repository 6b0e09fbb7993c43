using System;

namespace Shared.Storage.Users
{
	/// <summary>
	/// A user as the server lists it.
	/// </summary>
	public class ServerUser
	{
		public int UserId { get; set; }
		public string UserKey { get; set; }
		public string Username { get; set; }
		public string DisplayName { get; set; }
		public string Name { get; set; }
		public DateTime UpdatedUtcTime { get; set; }
		public RandomSequence Timestamp { get; set; }
	}
}
