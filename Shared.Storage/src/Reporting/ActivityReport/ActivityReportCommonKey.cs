/*
 * Value key made of a report group type byte and a key hash, buildable from a report group or
 * group list, with equality over both parts so it can key dictionaries and sets.
 */
namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActivityReportCommonKey
	{
		public byte ReportGroupType { get; }

		public string KeyHash { get; }

		public ActivityReportCommonKey(byte reportGroupType, string keyHash)
		{
			ReportGroupType = reportGroupType;
			KeyHash         = keyHash;
		}

		public ActivityReportCommonKey(ReportGroup group)
			: this(group.ReportGroupType, group.KeyHash)
		{
		}

		public ActivityReportCommonKey(ReportGroupList groupList)
			: this(groupList.ReportGroupType, groupList.KeyHash)
		{
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ActivityReportCommonKey);
		}

		protected bool Equals(ActivityReportCommonKey other)
		{
			return other != null && ReportGroupType == other.ReportGroupType && string.Equals(KeyHash, other.KeyHash);
		}

		public override int GetHashCode()
		{
			// Multiplying the type by 397 before the XOR keeps it apart from the hash bits; a null
			// KeyHash hashes as 0, matching Equals, where two null hashes compare equal.
			return (ReportGroupType * 397) ^ (KeyHash?.GetHashCode() ?? 0);
		}
	}
}
