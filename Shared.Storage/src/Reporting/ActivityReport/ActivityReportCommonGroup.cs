/*
 * Describes a common report group built from one positional database row.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActivityReportCommonGroup
	{
		public int CommonId { get; set; }

		public ActivityReportCommonKey CommonKey { get; set; }

		public string GroupType { get; set; }

		public string Key { get; set; }

		public string Name { get; set; }

		public string Color { get; set; }

		public byte[] Icon16 { get; set; }

		public byte[] Icon32 { get; set; }

		public bool? IsBillable { get; set; }

		/// <summary>
		/// Reads a ten-value row by index: 0 the id, 1 and 2 the common key's type byte and hash, 3
		/// to 6 strings, 7 and 8 icon bytes, 9 a nullable billable flag. The as casts give null for
		/// values of any other type, such as DBNull, and fewer than ten values throws.
		/// </summary>
		public static ActivityReportCommonGroup Create(object[] values)
		{
			return new ActivityReportCommonGroup
			       {
				       CommonId  = values[0].AsInt32(),
				       CommonKey = new ActivityReportCommonKey(values[1].AsByte(), values[2] as string),
				       GroupType = values[3] as string,
				       Key       = values[4] as string,
				       Name      = values[5] as string,
				       Color     = values[6] as string,
				       Icon16    = values[7] as byte[],
				       Icon32    = values[8] as byte[],
				       IsBillable = values[9].AsNullableBoolean(),
			       };
		}
	}
}
