/*
 * Resolves hashed document-folder keys back to the web-site and file folder names. Each name
 * becomes a folder key, and each key is hashed through TagStringsCache. Lookups then run from a
 * hash to a name, and from that name to its hashedToNames entry.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.DocumentTracking;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public class DocumentFolderKeys
	{
		/// <summary>
		/// Static initializers run in textual order, so these names must stay above the keys and
		/// dictionaries built from them; moved lower, they would still be null when read.
		/// </summary>
		private static readonly string appFilesFolderName = DocumentTypes.File;
		private static readonly string websitesFolderName = DocumentTypes.WebSite;
		public static readonly string WebSites = DocumentFolderHelper.GetFolderKey(websitesFolderName);
		public static readonly string Files = DocumentFolderHelper.GetFolderKey(appFilesFolderName);

		private static readonly Dictionary<string, string> knownNamesAndKeys = new Dictionary<string, string>
		{
			{ WebSites, websitesFolderName },
			{ Files, appFilesFolderName }
		};

		private static readonly Dictionary<string, string> hashedToNames = new Dictionary<string, string>
		{
			{ websitesFolderName, "" },
			{ appFilesFolderName, "" }
		};

		private static readonly Dictionary<string, string> displayFolderNames =
			knownNamesAndKeys.ToDictionary(f => GetKeyHashFromKey(f.Key), f => f.Value);

		public static string GetDisplayKeyFromKeyHash(string keyHash)
		{
			string retVal;
			displayFolderNames.TryGetValue(keyHash, out retVal);

			return retVal;
		}

		/// <summary>
		/// Two lookups: the hash resolves to a folder name, which then indexes hashedToNames. An
		/// unknown hash returns null before the second step.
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

		public static string GetKeyHashFromKey(string key)
		{
			return TagStringsCache.GetValue(key);
		}
	}
}
