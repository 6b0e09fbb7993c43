/*
 * Marks an attempt to create a timeline entity that already exists; TimelineEntityHelper maps it
 * to EntityAlreadyExists.
 */
using System;

namespace Shared.Storage.TimelineEntities
{
	internal class TimelineEntityAlreadyExistsException : InvalidOperationException
	{
		public TimelineEntityAlreadyExistsException()
		{
		}

		public TimelineEntityAlreadyExistsException(string message) : base(message)
		{
		}

		public TimelineEntityAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
