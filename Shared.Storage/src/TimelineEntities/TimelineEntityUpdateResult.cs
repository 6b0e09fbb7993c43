namespace Shared.Storage.TimelineEntities
{
	/// <summary>
	/// Success is 0, the default, so an unset result reads as Success.
	/// </summary>
	public enum TimelineEntityUpdateResult
	{
		Success,
		MergeRequired,
		EntityAlreadyExists,
		EntityNotFound,
	}
}
