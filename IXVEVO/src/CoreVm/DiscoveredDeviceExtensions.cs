using IXVEVO.Jarvis.Discovery;

namespace IXVEVO.CoreVm
{
    public static class DiscoveredDeviceExtensions
    {
        /// <summary>
        /// The app's contract of a device that discovery found.
        /// </summary>
        public static SmartAppDeviceDataContract AsSmartAppDeviceDataContract(this DiscoveredDevice device)
        {
            return new SmartAppDeviceDataContract(device);
        }
    }
}
