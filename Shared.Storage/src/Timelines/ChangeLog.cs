namespace Shared.Storage.Timelines
{
    /// <summary>
    /// The state of a timeline's change log: the ids of its first and last change, the last
    /// change removed by garbage collection, and the highest entity id handed out.
    /// </summary>
    public class ChangeLog
    {
        public string Key { get; }

        public RandomSequence FirstChangeId { get; }

        public RandomSequence LastChangeId { get; }

        public RandomSequence LastGarbageCollectedChangeId { get; }

        public int MaxEntityId { get; }

        public ChangeLog(string key, RandomSequence firstChangeId, RandomSequence lastChangeId, RandomSequence lastGarbageCollectedChangeId, int maxEntityId)
        {
            Key = key;
            FirstChangeId = firstChangeId;
            LastChangeId = lastChangeId;
            LastGarbageCollectedChangeId = lastGarbageCollectedChangeId;
            MaxEntityId = maxEntityId;
        }

        public ChangeLog WithChangeIds(RandomSequence firstChangeId, RandomSequence lastChangeId, RandomSequence lastGarbageCollectedChangeId)
        {
            return new ChangeLog(Key, firstChangeId, lastChangeId, lastGarbageCollectedChangeId, MaxEntityId);
        }

        public ChangeLog WithMaxEntityId(int maxEntityId)
        {
            return new ChangeLog(Key, FirstChangeId, LastChangeId, LastGarbageCollectedChangeId, maxEntityId);
        }
    }
}
