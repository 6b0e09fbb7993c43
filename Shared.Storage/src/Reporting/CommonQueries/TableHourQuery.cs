using Oblatix.CyveTor.Shared;

namespace Shared.Storage.Reporting.CommonQueries
{
	/// <summary>
	/// The hours from From (included) to To (not included); a null end is open.
	/// </summary>
	public class TableHourQuery
	{
		public Hour? From { get; }

		public Hour? To { get; }

		public TableHourQuery(Hour? from, Hour? to)
		{
			From = from;
			To = to;
		}
	}
}
