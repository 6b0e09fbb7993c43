namespace CyveTor.Client.TagCombinations.ServerTagCombinations
{
    /// <summary>
    /// Server tag combination list synchronization status change type.
    /// </summary>
    public enum ServerTagCombinationListSynchronizationStatusChangeType
    {
        /// <summary>
        /// Synchronization started.
        /// </summary>
        Started,

        /// <summary>
        /// Synchronization completed.
        /// </summary>
        Completed,

        /// <summary>
        /// Synchronization canceled.
        /// </summary>
        Canceled,

        /// <summary>
        /// Error occurred.
        /// </summary>
        ErrorOccured,
    }
}
