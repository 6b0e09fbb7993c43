using System;

namespace CyveTor.Client.Storage.ServerCommunication.V3.Resources {
    /// <summary>
    /// A screenshot of an environment. Image holds the picture in Format (e.g. "png") when it is sent; the
    /// server lists screenshots without it.
    /// </summary>
    public class ScreenshotResource {
        public string EnvironmentId { get; set; }
        public DateTimeOffset Time { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Sequence { get; set; }
        public string Format { get; set; }
        public byte[] Image { get; set; }
    }
}
