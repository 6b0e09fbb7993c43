namespace Oblatix.CyveTor.Plugins.Folders
{
    /// <summary>
    /// A folder of the day view that activities can be filed under.
    /// </summary>
    public class Folder
    {
    }
}
