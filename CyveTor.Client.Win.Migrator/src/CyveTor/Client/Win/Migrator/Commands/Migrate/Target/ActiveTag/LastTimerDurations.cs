/*
 * Wraps a list of key-duration pairs so the whole set is written as one document.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class LastTimerDurations
	{
		public List<LastDurationKeyValuePair> DurationList { get; set; }

		public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
		{
			DurationList = durationList;
		}
	}
}
