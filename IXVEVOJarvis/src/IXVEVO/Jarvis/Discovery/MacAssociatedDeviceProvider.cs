using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;
using PrintCore;

namespace IXVEVO.Jarvis.Discovery
{
    public interface IAssociatedDeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// The devices that are installed as print queues of this computer.
        /// </summary>
        Task<IList<DiscoveredDevice>> GetAssociatedDevicesAsync();

        /// <summary>
        /// Marks the device associated when a print queue of this computer leads to it, and adds
        /// that queue to its system devices.
        /// </summary>
        Task UpdateInstallStatusAsync(DiscoveredDevice device);
    }

    /// <summary>
    /// Finds the printers installed as print queues of this computer: a network queue gives a
    /// network device at the queue's host and port, a USB queue a USB device.
    /// </summary>
    public class MacAssociatedDeviceProvider : DeviceProviderBase, IAssociatedDeviceProvider
    {
        private readonly IConnectionHelper _connectionHelper;

        public MacAssociatedDeviceProvider(IConnectionHelper connectionHelper, ILogHelper logHelper) : base(DeviceProviderId.Associated, logHelper)
        {
            _connectionHelper = connectionHelper;
        }

        protected override async Task SearchAsync(CancellationToken token)
        {
            foreach (var device in await GetAssociatedDevicesAsync())
            {
                token.ThrowIfCancellationRequested();
                OnDeviceFound(device);
            }
        }

        public async Task<IList<DiscoveredDevice>> GetAssociatedDevicesAsync()
        {
            var devices = new List<DiscoveredDevice>();
            foreach (var queue in GetInstalledQueues())
            {
                var device = FromQueue(queue.Name, queue.DeviceUri);
                if (device.IsNetworkConnected)
                {
                    await _connectionHelper.VerifyNetworkConnection(device);
                }
                devices.Add(device);
            }
            return devices;
        }

        public async Task UpdateInstallStatusAsync(DiscoveredDevice device)
        {
            if (device == null)
            {
                return;
            }
            var queues = GetInstalledQueues()
                .Select(q => FromQueue(q.Name, q.DeviceUri))
                .Where(q => q.IsNetworkConnected ? string.Equals(q.IpAddress, device.IpAddress, StringComparison.OrdinalIgnoreCase) : q.IsUsbConnected && device.IsUsbConnected && q.DisplayName.StartsWith(device.DisplayName ?? string.Empty, StringComparison.Ordinal))
                .ToList();
            device.IsAssociated = queues.Count > 0;
            foreach (var queue in queues)
            {
                device.InitializeFrom(new DiscoveredDevice { SystemDevices = queue.SystemDevices }, false);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// A device for one print queue: "ipp://host:port/…", "ipps://…", "http://…",
        /// "socket://host:port" and "lpd://host/…" lead to the network, "usb://…" to USB.
        /// </summary>
        internal static DiscoveredDevice FromQueue(string name, string deviceUri)
        {
            var device = new DiscoveredDevice { DisplayName = name, IsAssociated = true };
            Uri.TryCreate(deviceUri ?? string.Empty, UriKind.Absolute, out var uri);
            device.SystemDevices.Add(new SystemDevice { Path = deviceUri, PrinterPort = uri?.Host });
            if (uri == null || uri.Scheme == "usb")
            {
                device.Usb.IsConnected = uri != null;
                device.Usb.Address = deviceUri;
                return device;
            }
            var host = uri.HostNameType == UriHostNameType.IPv6 ? uri.Host : uri.Host.Trim('[', ']');
            device.Network.IpAddress = host.Trim('[', ']');
            device.Network.Address = uri.IsDefaultPort || uri.Port < 0 ? host : $"{host}:{uri.Port}";
            return device;
        }

        /// <summary>
        /// The print queues of this computer (name and device URI), from the macOS printing system.
        /// </summary>
        private IEnumerable<(string Name, string DeviceUri)> GetInstalledQueues()
        {
            PMServer.CreatePrinterList(out var printers);
            return (printers ?? new PMPrinter[0]).Select(p => (p.Name, p.DeviceUrl?.AbsoluteString));
        }
    }
}
