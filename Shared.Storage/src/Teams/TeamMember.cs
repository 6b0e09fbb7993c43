using System;

namespace Shared.Storage.Teams
{
	/// <summary>
	/// A user in a team, on one device or, with a null device name, on all devices. Equal when
	/// user and device are equal.
	/// </summary>
	public class TeamMember : IEquatable<TeamMember>
	{
		public int UserId { get; }

		public string DeviceName { get; }

		public TeamMember(int userId, string deviceName)
		{
			UserId = userId;
			DeviceName = deviceName;
		}

		public bool Includes(int userId, string deviceName)
		{
			return UserId == userId && (DeviceName == null || DeviceName == deviceName);
		}

		/// <summary>
		/// "5" for all devices of user 5, "5/PC" for its device PC.
		/// </summary>
		public string Format()
		{
			return DeviceName == null ? UserId.ToString() : UserId + "/" + DeviceName;
		}

		public bool Equals(TeamMember other)
		{
			return other != null && UserId == other.UserId && DeviceName == other.DeviceName;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TeamMember);
		}

		public override int GetHashCode()
		{
			return (UserId * 397) ^ (DeviceName?.GetHashCode() ?? 0);
		}

		public override string ToString()
		{
			return Format();
		}
	}
}
