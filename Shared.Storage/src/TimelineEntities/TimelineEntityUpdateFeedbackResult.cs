/*
 * Pairs an update result with the ids of conflicting entities; if no ids are passed, params yields
 * an empty array.
 */
namespace Shared.Storage.TimelineEntities
{
	public class TimelineEntityUpdateFeedbackResult
	{
		public TimelineEntityUpdateResult UpdateResult { get; }

		public int[] ConflictedEntityIds { get; }

		public TimelineEntityUpdateFeedbackResult(
			TimelineEntityUpdateResult updateResult,
			params int[] conflictedEntityIds)
		{
			UpdateResult = updateResult;
			ConflictedEntityIds = conflictedEntityIds;
		}
	}
}
