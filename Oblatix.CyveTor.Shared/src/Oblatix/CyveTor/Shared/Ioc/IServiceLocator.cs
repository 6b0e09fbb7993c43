namespace Oblatix.CyveTor.Shared.Ioc
{
    /// <summary>
    /// Hands out the services of the application's container.
    /// </summary>
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}
