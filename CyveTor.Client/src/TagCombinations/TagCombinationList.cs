namespace CyveTor.Client.TagCombinations
{
    /// <summary>
    /// A list of tag combinations offered for quick tagging. CacheTimestamp is the server's entity tag of
    /// the list it was last read from; Timestamp the stored revision.
    /// </summary>
    public class TagCombinationList
    {
        public int TagCombinationListId { get; set; }
        public string Timestamp { get; set; }
        public string CacheTimestamp { get; set; }
        public TagCombination[] TagCombinations { get; set; }
    }
}
