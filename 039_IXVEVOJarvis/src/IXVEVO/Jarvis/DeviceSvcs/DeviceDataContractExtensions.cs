using System.Threading.Tasks;
using IXVEVO.Jarvis.Discovery;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public static class DeviceDataContractExtensions
    {
        /// <summary>
        /// The discovered device as a device record, its identity taken from discovery.
        /// </summary>
        public static DeviceDataContract AsDeviceDataContract(this DiscoveredDevice device)
        {
            return device == null ? null : new DeviceDataContract(device);
        }

        public static Task<bool> VerifyNetworkConnection(this IConnectionHelper connectionHelper, DeviceDataContract device)
        {
            return device?.Discovery == null ? Task.FromResult(false) : connectionHelper.VerifyNetworkConnection(device.Discovery);
        }

        public static Task<bool> VerifyUsbConnection(this IConnectionHelper connectionHelper, DeviceDataContract device)
        {
            return device?.Discovery == null ? Task.FromResult(false) : connectionHelper.VerifyUsbConnection(device.Discovery);
        }
    }
}
