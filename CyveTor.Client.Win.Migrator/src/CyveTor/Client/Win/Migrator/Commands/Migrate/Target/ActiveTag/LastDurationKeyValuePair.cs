/*
 * Pairs a string key with a TimeSpan, one entry in the stored list of last timer durations.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
	public class LastDurationKeyValuePair
	{
		public string Key { get; set; }
		public TimeSpan Value { get; set; }

		public LastDurationKeyValuePair(string key, TimeSpan value)
		{
			Key = key;
			Value = value;
		}
	}
}
