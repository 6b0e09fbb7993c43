namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>
    /// The sections of the list of sources to add.
    /// </summary>
    public enum StandardSourceCategories
    {
        Other,
        Connectivity
    }
}
