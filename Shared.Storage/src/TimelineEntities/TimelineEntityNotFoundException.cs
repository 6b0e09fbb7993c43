/*
 * Marks an update to a timeline entity that does not exist; TimelineEntityHelper maps it to
 * EntityNotFound.
 */
using System;

namespace Shared.Storage.TimelineEntities
{
	internal class TimelineEntityNotFoundException : InvalidOperationException
	{
		public TimelineEntityNotFoundException()
		{
		}

		public TimelineEntityNotFoundException(string message) : base(message)
		{
		}

		public TimelineEntityNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
