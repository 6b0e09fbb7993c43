namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Marks a text of the user interface for translation; the text is its own key and shows as written
    /// until a translation is given.
    /// </summary>
    public static class Tr
    {
        public static string _(string text)
        {
            return text;
        }
    }
}
