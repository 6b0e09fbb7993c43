namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The kinds of entity a change log holds.
    /// </summary>
    public static class EntityTypes
    {
        public const string Folder = "Folder";
        public const string Group = "Group";
        public const string GroupList = "GroupList";
        public const string Activity = "Activity";
    }
}
