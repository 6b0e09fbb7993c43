using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// Maps hashed tag keys back to the four computer-usage keys, each built from the "CyveTor/"
	/// prefix.
	/// </summary>
	public static class ComputerUsageKeys
	{
		private const string ComputerUsagePrefix = "CyveTor/";
		private const string ActiveKey = ComputerUsagePrefix + "Active";
		private const string AwayKey = ComputerUsagePrefix + "Away";
		private const string SessionLockedKey = ComputerUsagePrefix + "SessionLocked";
		private const string PowerOffKey = ComputerUsagePrefix + "PowerOff";
		public static readonly string Active = TagKeyHelper.GetTagKey(ActiveKey);
		public static readonly string Away = TagKeyHelper.GetTagKey(AwayKey);
		public static readonly string SessionLocked = TagKeyHelper.GetTagKey(SessionLockedKey);
		public static readonly string PowerOff = TagKeyHelper.GetTagKey(PowerOffKey);

		private static readonly Dictionary<string, string> hashedToNames = new Dictionary<string, string>
		{
			{ ActiveKey, "" },
			{ AwayKey, "" },
			{ SessionLockedKey, "" },
			{ PowerOffKey, "" }
		};

		private static readonly Dictionary<string, string> knownTagNames = new Dictionary<string, string>
		{
			{ Active, ActiveKey },
			{ Away, AwayKey },
			{ SessionLocked, SessionLockedKey },
			{ PowerOff, PowerOffKey }
		};

		/// <summary>
		/// Keyed by the hash of each public tag key, so a hash read from the source resolves to its
		/// plain key such as "CyveTor/Away".
		/// </summary>
		private static readonly Dictionary<string, string> displayTagNames =
			knownTagNames.ToDictionary(f => GetKeyHashFromKey(f.Key), f => f.Value);

		/// <summary>
		/// Returns null when the hash is not one of the four known computer-usage keys.
		/// </summary>
		public static string GetDisplayKeyFromKeyHash(string keyHash)
		{
			string retVal;
			displayTagNames.TryGetValue(keyHash, out retVal);

			return retVal;
		}

		/// <summary>
		/// Null for an unknown hash; otherwise the name stored for that plain key in hashedToNames,
		/// which is empty for every key.
		/// </summary>
		public static string GetDisplayNameFromKeyHash(string keyHash)
		{
			var hashed = GetDisplayKeyFromKeyHash(keyHash);

			if (hashed != null)
			{
				return hashedToNames.GetValueOrDefault(hashed);
			}

			return null;
		}


		/// <summary>
		/// The hash comes from TagStringsCache, so the dictionary above only matches hashes
		/// produced the same way.
		/// </summary>
		public static string GetKeyHashFromKey(string key)
		{
			return TagStringsCache.GetValue(key);
		}
	}
}
