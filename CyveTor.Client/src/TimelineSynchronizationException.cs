/*
 * Exception type for timeline synchronization errors, with the standard constructors: none, a
 * message, a message with inner exception, and the protected serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace CyveTor.Client
{
	[Serializable]
	public class TimelineSynchronizationException : Exception
	{
		public TimelineSynchronizationException() 
		{ 
		}

		public TimelineSynchronizationException(string message) : base(message) 
		{ 
		}

		public TimelineSynchronizationException(string message, Exception inner) : base(message, inner) 
		{ 
		}

		protected TimelineSynchronizationException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{ 
		}
	}
}
