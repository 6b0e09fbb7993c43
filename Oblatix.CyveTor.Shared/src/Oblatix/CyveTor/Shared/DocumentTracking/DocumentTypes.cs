namespace Oblatix.CyveTor.Shared.DocumentTracking
{
    /// <summary>
    /// The kinds of document a retriever reports.
    /// </summary>
    public static class DocumentTypes
    {
        public const string File = "File";

        public const string WebSite = "WebSite";
    }
}
