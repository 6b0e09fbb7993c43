namespace Oblatix.CyveTor.Shared.Helpers
{
    /// <summary>
    /// Keys of the document folders (web sites, files): the folder's name as a tag key.
    /// </summary>
    public static class DocumentFolderHelper
    {
        public static string GetFolderKey(string folderName)
        {
            return TagKeyHelper.GetTagKey(folderName);
        }
    }
}
