/*
 * Extension helpers that turn discovery results into device records. They also check a record's
 * network or USB link by passing its Discovery data to an IConnectionHelper.
 */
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
            // A null device stays null instead of throwing, so calls can be chained.
            return device == null ? null : new DeviceDataContract(device);
        }

        /// <summary>
        /// A device record is one already.
        /// </summary>
        public static DeviceDataContract AsDeviceDataContract(this DeviceDataContract device)
        {
            // Returns the same instance, so code holding either type can call AsDeviceDataContract
            // the same way.
            return device;
        }

        public static Task<bool> VerifyNetworkConnection(this IConnectionHelper connectionHelper, DeviceDataContract device, bool retry = false)
        {
            // A null device, or one with no Discovery data, gives false without calling the
            // helper. The retry flag is passed on unchanged.
            return device?.Discovery == null ? Task.FromResult(false) : connectionHelper.VerifyNetworkConnection(device.Discovery, retry);
        }

        public static Task<bool> VerifyUsbConnection(this IConnectionHelper connectionHelper, DeviceDataContract device)
        {
            return device?.Discovery == null ? Task.FromResult(false) : connectionHelper.VerifyUsbConnection(device.Discovery);
        }
    }
}
