using System.Threading.Tasks;

namespace CyveTor.Client.ApplicationControlling
{
	/// <summary>
	/// Starts the client's services and stops them at the end.
	/// </summary>
	public interface IApplicationController
	{
		/// <summary>
		/// True when every startup service started.
		/// </summary>
		Task<bool> RunAsync(string[] args);

		Task ExitAsync();
	}
}
