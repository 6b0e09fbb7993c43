/*
 * Turns an activity's XML text data into name/value pairs, lazily, so parsing and any XmlException
 * happen only on enumeration. Each non-empty child other than Tag yields its decoded name with its
 * text. A Type element's number is replaced by its value in relatedActivityIdMap.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public static class SourceEntityTextDataHelper
	{
		public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
		{
			// XDocument.Parse rejects a leading byte-order mark, so it is stripped first.
			if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
			{
				textData = textData.Substring(1);
			}

			XElement root = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;

			if (root == null)
				yield break;

			foreach (var current in root.Elements())
			{
				if (current.IsEmpty || current.Name.LocalName == "Tag")
					continue;

				object value;
				if (current.Name.LocalName == "Type")
				{
					int mappedValue;
					var tagKeyHashedOrRelatedActivityId = current.Value;
					// A Type value that is not numeric or not in the map drops the element rather
					// than emitting it unmapped.
					if (!int.TryParse(tagKeyHashedOrRelatedActivityId, out mappedValue))
						continue;

					if (!relatedActivityIdMap.ContainsKey(mappedValue))
						continue;

					value = relatedActivityIdMap.GetValueOrDefault(mappedValue);
				}
				else
				{
					value = current.Value;
				}

				yield return new KeyValuePair<string, object>(XmlConvert.DecodeName(current.Name.LocalName), value);
			}
		}
	}
}
