// Stand-in for the device identification of the Windows client: the device is this machine and user,
// identified by a hash of their names, so the id stays the same between runs.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.DeviceInformation
{
    public class DeviceInfoReader : IDeviceInfoReader
    {
        public Task<DeviceInfo> GetDeviceInfoAsync(CancellationToken cancellationToken)
        {
            var name = Environment.MachineName;
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(name + "\\" + Environment.UserName));
                return Task.FromResult(new DeviceInfo(new Guid(hash).ToString("N"), name));
            }
        }
    }
}
