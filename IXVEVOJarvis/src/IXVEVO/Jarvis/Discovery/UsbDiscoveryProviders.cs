using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery
{
    /// <summary>
    /// Finds printers on the computer's USB ports through the macOS USB host. This build has no
    /// such host, so a search finds no device and ends at once.
    /// </summary>
    public class MacUsbDiscoveryProvider : DeviceProviderBase
    {
        public MacUsbDiscoveryProvider(ILogHelper logHelper) : base(DeviceProviderId.Usb, logHelper)
        {
        }

        protected override Task SearchAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Finds IPP-over-USB printers through the macOS USB host; like <see cref="MacUsbDiscoveryProvider"/>,
    /// it finds none in this build.
    /// </summary>
    public class MacIppUsbDiscoveryProvider : DeviceProviderBase
    {
        public MacIppUsbDiscoveryProvider(ILogHelper logHelper) : base(DeviceProviderId.IppUsb, logHelper)
        {
        }

        protected override Task SearchAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
