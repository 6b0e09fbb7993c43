/*
 * Runs an entity update and reports its outcome as a result value instead of an exception.
 */
using System;
using System.Threading.Tasks;

namespace Shared.Storage.TimelineEntities
{
	internal static class TimelineEntityHelper
	{
		public static async Task<TimelineEntityUpdateResult> CreateTimelineEntityUpdateResult(
			Func<Task> timelineEntityUpdateAction)
		{
			try
			{
				// Only the three entity exceptions below become results; any other exception
				// reaches the caller.
				await timelineEntityUpdateAction();
				return TimelineEntityUpdateResult.Success;
			}
			catch (TimelineEntityMergeRequiredException)
			{
				return TimelineEntityUpdateResult.MergeRequired;
			}
			catch (TimelineEntityAlreadyExistsException)
			{
				return TimelineEntityUpdateResult.EntityAlreadyExists;
			}
			catch (TimelineEntityNotFoundException)
			{
				return TimelineEntityUpdateResult.EntityNotFound;
			}
		}
	}
}
