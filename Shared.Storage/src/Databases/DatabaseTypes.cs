namespace Shared.Storage.Databases
{
    /// <summary>
    /// Other is the only member, so it is also the default value.
    /// </summary>
    public enum DatabaseTypes
    {
        Other,
    }
}
