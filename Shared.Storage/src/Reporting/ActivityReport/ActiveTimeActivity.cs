/*
 * Immutable record of one named activity span between a start and an end time, with an optional
 * group list id and an optional active flag, all set once by the constructor.
 */
using System;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActiveTimeActivity
	{
		public string    Name        { get; }

		public Int32? GroupListId { get; }

		public bool? IsActive     { get; }

		public DateTime  StartTime   { get; }

		public DateTime  EndTime     { get; }

		public ActiveTimeActivity(string name, int? groupListId, bool? isActive, DateTime startTime, DateTime endTime)
		{
			this.Name        = name;
			this.GroupListId = groupListId;
			this.IsActive    = isActive;
			this.StartTime   = startTime;
			this.EndTime     = endTime;
		}
	}
}
