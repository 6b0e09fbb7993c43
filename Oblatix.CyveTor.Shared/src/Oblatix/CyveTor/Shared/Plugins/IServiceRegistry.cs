namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>
    /// Lets a plug-in hand its services to the host.
    /// </summary>
    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance) where T : class;

        void RegisterInstance<T>() where T : class;
    }
}
