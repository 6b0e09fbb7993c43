namespace CyveTor.Client.Licensing
{
	/// <summary>
	/// The licence the client runs under. Synchronization needs one that supports all features; with no
	/// licence installed nothing is supported.
	/// </summary>
	public class License
	{
		private readonly bool _supportsAllFeatures;

		private License(bool supportsAllFeatures)
		{
			_supportsAllFeatures = supportsAllFeatures;
		}

		/// <summary>
		/// The installed licence; none is installed here.
		/// </summary>
		public static License Current { get; } = new License(false);

		public bool SupportsAllFeatures() => _supportsAllFeatures;
	}
}
