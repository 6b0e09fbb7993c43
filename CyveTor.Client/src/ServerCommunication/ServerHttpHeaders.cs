/*
 * Turns the current system and device description into HTTP headers, one per environment value,
 * each named with a fixed prefix followed by the Pascal-cased key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace CyveTor.Client.ServerCommunication {
    public class ServerHttpHeaders {
        public ServerHttpHeaders(IDeviceInfoReader deviceInfoReader) {
            _deviceInfoReader = deviceInfoReader;
        }

        /// <summary>
        /// CreateCurrent and the device lookup run when Enumerate is called, and only the
        /// projection to headers is deferred. .Result blocks the thread until device info arrives,
        /// cannot be cancelled, and reports a failure as AggregateException.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Enumerate() =>
            SystemEnvironment.CreateCurrent(SystemInfo.Current, _deviceInfoReader.GetDeviceInfoAsync(CancellationToken.None).Result)
                             .Select(kv => SystemHeader(kv.Key, kv.Value));

        private static KeyValuePair<string, string> SystemHeader(string name, string value) =>
            new KeyValuePair<string, string>("CyveTor-Env-" + StringExtensions.ToPascalCase(name), value);

        private readonly IDeviceInfoReader _deviceInfoReader;
    }
}
