namespace CyveTor.Client.Win.Migrator.Properties
{
    /// <summary>
    /// The migrator's messages: {0} the ids, {1} a line break.
    /// </summary>
    internal static class Resources
    {
        internal static string SourceGroupListsIgnored => "Source group lists ignored (not found): {0}.{1}";

        internal static string SourceGroupsIgnored => "Source groups ignored (not found): {0}.{1}";

        internal static string SourceFoldersIgnored => "Source folders ignored (not found): {0}.{1}";
    }
}
