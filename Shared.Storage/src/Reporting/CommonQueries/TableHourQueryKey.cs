namespace Shared.Storage.Reporting.CommonQueries
{
	/// <summary>
	/// The table that hour ranges are read from.
	/// </summary>
	public enum TableHourQueryKey
	{
		/// <summary>The activities by the hours they cover.</summary>
		ActivityByHour,
	}
}
