namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>
    /// What the tracker keys a retriever's cached answer on.
    /// </summary>
    public enum DocumentCacheOption
    {
        Cache,
        CacheTitle,
        ApplicationName
    }
}
