namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Gives the text of a translation key in the user's language, with {0}-style arguments filled in.
    /// </summary>
    public interface ITranslator
    {
        string Translate(string key, params object[] args);
    }
}
