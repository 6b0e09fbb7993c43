namespace Oblatix.CyveTor.Client.Main.Logic
{
    /// <summary>
    /// Ends the running client.
    /// </summary>
    public interface IApplicationController
    {
        void ShutdownApplication();
    }
}
