using System.Collections;
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.DeviceInformation;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// The environment (device and system) a change or a request comes from, as name/value pairs.
    /// </summary>
    public class SystemEnvironment : IEnumerable<KeyValuePair<string, string>>
    {
        public string EnvironmentId { get; set; }
        public string DeviceName { get; set; }
        public string OperatingSystem { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// EnvironmentId is the device id; either argument null throws NullReferenceException.
        /// </summary>
        public static SystemEnvironment CreateCurrent(SystemInfo systemInfo, DeviceInfo deviceInfo)
        {
            return new SystemEnvironment
            {
                EnvironmentId = deviceInfo.DeviceId,
                DeviceName = deviceInfo.DeviceName,
                OperatingSystem = systemInfo.OperatingSystem,
                OperatingSystemVersion = systemInfo.OperatingSystemVersion,
                ApplicationVersion = systemInfo.ApplicationVersion
            };
        }

        /// <summary>
        /// The values that are set, by camel-case name.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // Fixed order, and these names are the keys callers receive.
            var values = new[]
            {
                new KeyValuePair<string, string>("environmentId", EnvironmentId),
                new KeyValuePair<string, string>("deviceName", DeviceName),
                new KeyValuePair<string, string>("operatingSystem", OperatingSystem),
                new KeyValuePair<string, string>("operatingSystemVersion", OperatingSystemVersion),
                new KeyValuePair<string, string>("applicationVersion", ApplicationVersion)
            };
            foreach (var value in values)
            {
                // Only null is skipped; an empty value is still yielded.
                if (value.Value != null) yield return value;
            }
        }

        /// <summary>
        /// Non-generic callers get the same pairs.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
