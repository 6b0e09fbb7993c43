namespace CyveTor.Client.Synchronization
{
    /// <summary>
    /// Types of entities that can be synchronized.
    /// </summary>
    public enum SynchronizationEntityType
    {
        /// <summary>
        /// Timeline entity.
        /// </summary>
        Timeline,

        /// <summary>
        /// Screenshots entity.
        /// </summary>
        Screenshots
    }
}
