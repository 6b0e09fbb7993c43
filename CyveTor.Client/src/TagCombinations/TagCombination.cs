namespace CyveTor.Client.TagCombinations
{
    /// <summary>
    /// A set of tags with free notes kept alongside.
    /// </summary>
    public class TagCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
