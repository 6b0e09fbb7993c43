namespace Oblatix.CyveTor.Shared.Screenshots
{
    public static class ScreenshotStorageConfigurationService
    {
        /// <summary>
        /// The name of the provider screenshots are stored with when the settings name none.
        /// </summary>
        public static string DefaultProviderName { get; set; }
    }
}
