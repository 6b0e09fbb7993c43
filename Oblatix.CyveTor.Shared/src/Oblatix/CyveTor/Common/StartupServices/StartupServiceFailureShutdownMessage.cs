namespace Oblatix.CyveTor.Common.StartupServices
{
    /// <summary>
    /// The message a startup service leaves for the user when it stops the application's start;
    /// the application shows it once it has shut down.
    /// </summary>
    public static class StartupServiceFailureShutdownMessage
    {
        public static string Message { get; set; }
    }
}
