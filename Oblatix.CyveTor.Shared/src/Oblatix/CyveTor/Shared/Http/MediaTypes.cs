namespace Oblatix.CyveTor.Shared.Http
{
    public static class MediaTypes
    {
        /// <summary>
        /// Content type of a body sent as URL-encoded name=value pairs.
        /// </summary>
        public const string FormUrlEncoded = "application/x-www-form-urlencoded";
    }
}
