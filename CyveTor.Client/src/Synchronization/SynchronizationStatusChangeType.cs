namespace CyveTor.Client.Synchronization
{
    /// <summary>
    /// Types of synchronization status changes.
    /// </summary>
    public enum SynchronizationStatusChangeType
    {
        /// <summary>
        /// Synchronization has started.
        /// </summary>
        Started,

        /// <summary>
        /// Synchronization has completed successfully.
        /// </summary>
        Completed,

        /// <summary>
        /// Synchronization progress has changed.
        /// </summary>
        ProgressChanged,

        /// <summary>
        /// An error occurred during synchronization.
        /// </summary>
        ErrorOccured
    }
}
