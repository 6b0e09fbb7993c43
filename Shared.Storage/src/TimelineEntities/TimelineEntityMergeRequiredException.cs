/*
 * Signals that duplicate entities must be merged first and carries their ids; TimelineEntityHelper
 * maps it to MergeRequired and drops the ids.
 */
using System;

namespace Shared.Storage.TimelineEntities
{
	internal class TimelineEntityMergeRequiredException : InvalidOperationException
	{
		public int[] DuplicateEntityIds { get; }

		/// <summary>
		/// Without a message argument, the base exception uses its default message.
		/// </summary>
		public TimelineEntityMergeRequiredException(int[] duplicateEntityIds)
		{
			DuplicateEntityIds = duplicateEntityIds;
		}

		public TimelineEntityMergeRequiredException(string message, int[] duplicateEntityIds) : base(message)
		{
			DuplicateEntityIds = duplicateEntityIds;
		}

		public TimelineEntityMergeRequiredException(string message, Exception innerException, int[] duplicateEntityIds)
			: base(message, innerException)
		{
			DuplicateEntityIds = duplicateEntityIds;
		}
	}
}
