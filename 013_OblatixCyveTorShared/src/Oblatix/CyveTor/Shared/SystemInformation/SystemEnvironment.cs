namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// The environment (installation) and device that made a change.
    /// </summary>
    public class SystemEnvironment
    {
        public string EnvironmentId { get; set; }

        public string DeviceName { get; set; }
    }
}
