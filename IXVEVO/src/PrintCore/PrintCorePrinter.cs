using System;
using System.Linq;
using IXVEVO.Jarvis.Discovery;

namespace PrintCore
{
    /// <summary>
    /// The print queues of this computer seen from a discovered printer.
    /// </summary>
    public static class PrintCorePrinter
    {
        private const string USB_SCHEME = "usb";

        /// <summary>
        /// The location of the USB print queue that leads to the device: the queue whose device
        /// URI is the device's USB address or one of its system device paths, or else the first USB
        /// queue named after the device. Null when no USB queue leads to it.
        /// </summary>
        public static string GetUsbLocation(DiscoveredDevice discovery)
        {
            if (discovery == null)
            {
                return null;
            }

            PMPrinter[] printers;
            PMServer.CreatePrinterList(out printers);
            var usbQueues = (printers ?? new PMPrinter[0]).Where(p => p.DeviceUrl?.Scheme == USB_SCHEME).ToList();

            var paths = discovery.SystemDevices?.Select(d => d.Path).Where(p => !string.IsNullOrEmpty(p)).ToList();
            var queue = usbQueues.FirstOrDefault(p => string.Equals(p.DeviceUrl.AbsoluteString, discovery.Usb?.Address, StringComparison.Ordinal)
                                                      || (paths?.Contains(p.DeviceUrl.AbsoluteString) ?? false))
                        ?? usbQueues.FirstOrDefault(p => !string.IsNullOrEmpty(discovery.DisplayName) && p.Name.StartsWith(discovery.DisplayName, StringComparison.Ordinal));
            return queue?.Location;
        }
    }
}
