namespace Oblatix.CyveTor.Shared.Helpers
{
    /// <summary>
    /// Tag keys: a tag's name trimmed and in lower case, so names that differ only in case or
    /// surrounding blanks give one key.
    /// </summary>
    public static class TagKeyHelper
    {
        public static string GetTagKey(string name)
        {
            return name?.Trim().ToLowerInvariant();
        }
    }
}
