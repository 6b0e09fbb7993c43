namespace Oblatix.CyveTor.Shared.ObjectBuilding
{
    /// <summary>
    /// Creates objects of types nobody registered, handing their constructors the services they ask for.
    /// </summary>
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}
