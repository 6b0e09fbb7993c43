/*
 * Holds one row of group data filled from an object array by Create, which reads seven columns by
 * position and combines the second and third into a single key object.
 */
using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ActivityReportCommonGroupList
	{
		public int CommonId { get; set; }

		public ActivityReportCommonKey CommonKey { get; set; }

		public string Key { get; set; }

		public string Name { get; set; }

		public string Color { get; set; }

		public bool? IsBillable { get; set; }

		/// <summary>
		/// Positional row mapping; the index order must match the selecting query.
		/// </summary>
		public static ActivityReportCommonGroupList Create(object[] r)
		{
			// Columns 1 and 2 together form CommonKey; the 'as' casts turn a DBNull or non-string
			// value into null rather than throwing.
			return new ActivityReportCommonGroupList
			       {
				       CommonId   = r[0].AsInt32(),
				       CommonKey  = new ActivityReportCommonKey(r[1].AsByte(), r[2] as string),
				       Key        = r[3] as string,
				       Name       = r[4] as string,
				       Color      = r[5] as string,
				       IsBillable = r[6].AsNullableBoolean()
			       };
		}
	}
}
