/*
 * Builds a device id by formatting a TeamMember from user id and device name, and a display name
 * in the form "device (username)".
 */
using Oblatix.CyveTor.Shared;
using Shared.Storage.Teams;
using Shared.Storage.Timelines;

namespace Shared.Storage.Reporting.ReportQueries
{
	public class TimelineDevice
	{
		public static string CreateId(string deviceName, int userId)
		{
			return new TeamMember(userId, deviceName).Format();
		}

		public static string CreateName(string deviceName, string username)
		{
			return deviceName + " (" + username + ")";
		}
	}
}
