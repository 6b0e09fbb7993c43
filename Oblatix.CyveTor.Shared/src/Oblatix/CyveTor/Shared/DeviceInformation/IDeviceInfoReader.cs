using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
        /// <summary>
        /// Reads the device id and name; the token may cancel the read.
        /// </summary>
        Task<DeviceInfo> GetDeviceInfoAsync(CancellationToken cancellationToken);
    }
}
