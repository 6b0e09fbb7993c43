namespace Oblatix.CyveTor.Client.Main.Views
{
    /// <summary>
    /// The buttons a page shows under its content.
    /// </summary>
    public enum MessageButtons
    {
        Default,
        Cancel
    }
}
