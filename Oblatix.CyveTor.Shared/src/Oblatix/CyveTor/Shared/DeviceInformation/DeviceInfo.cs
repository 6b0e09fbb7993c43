namespace Oblatix.CyveTor.Shared.DeviceInformation
{
    /// <summary>
    /// Device id and display name, both fixed at construction.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public string DeviceId { get; }
        public string DeviceName { get; }
    }
}
