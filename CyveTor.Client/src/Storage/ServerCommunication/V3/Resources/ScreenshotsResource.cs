namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// The screenshot array as one resource body.
    /// </summary>
    public class ScreenshotsResource {
        public ScreenshotResource[] Screenshots { get; set; }
    }
}
