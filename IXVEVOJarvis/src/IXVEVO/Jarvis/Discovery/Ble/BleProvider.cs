using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Discovery.Ble
{
    public static class BleUtils
    {
        public enum SupportState
        {
            NotSupported,
            Supported,
        }
    }

    /// <summary>
    /// States a printer reports while it is set up over Bluetooth LE.
    /// </summary>
    public enum HpBleStatus : sbyte
    {
        Idle = 0,
        ResettingWifi = 1,
    }

    /// <summary>
    /// A printer reached over Bluetooth LE.
    /// </summary>
    public interface IHpBleDevice
    {
        Guid Id { get; }

        /// <summary>
        /// Asks the printer to scan for Wi-Fi networks; false when it cannot be asked.
        /// </summary>
        Task<bool> InitiateWifiScanning(CancellationToken token);

        /// <summary>
        /// Hands each network of the printer's scan to <paramref name="networkFound"/> until the
        /// scan ends.
        /// </summary>
        Task WaitForWifiScan(Action<IWifiNetworkInfo> networkFound, CancellationToken token);
    }

    public class HpBleDevice : IHpBleDevice
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public bool HasWifiSetupService { get; set; }

        /// <summary>
        /// The device as discovery reports it.
        /// </summary>
        public DiscoveredDevice Ddc { get; set; }

        /// <summary>
        /// The printer is asked over the computer's Bluetooth LE adapter, which this build does not
        /// have, so it cannot be asked.
        /// </summary>
        public Task<bool> InitiateWifiScanning(CancellationToken token)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// No scan was started, so it ends with no network.
        /// </summary>
        public Task WaitForWifiScan(Action<IWifiNetworkInfo> networkFound, CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }

    public interface IBleProvider : IDeviceProvider
    {
        bool IncludeSmb { get; set; }

        /// <summary>
        /// Also report printers that advertise no name.
        /// </summary>
        bool IncludeUnnamed { get; set; }

        /// <summary>
        /// Also report printers that offer no Wi-Fi set-up service.
        /// </summary>
        bool IncludeNonWifiSetup { get; set; }

        Task<BleUtils.SupportState> IsSupported(bool refresh);

        /// <summary>
        /// Ignore printers heard more weakly than this (dBm).
        /// </summary>
        void SetRssiLimit(int rssi);

        /// <summary>
        /// Report the printer whose Wi-Fi access point has this BSSID even when it is weak.
        /// </summary>
        void AddPreferredBssid(string bssid);

        IHpBleDevice GetBleDevice(Guid deviceId);

        IHpBleDevice GetBleDevice(DiscoveredDevice device);
    }

    /// <summary>
    /// Finds printers that advertise over Bluetooth LE. This build has no Bluetooth LE adapter:
    /// the provider says it is not supported, and a search finds no device and ends at once.
    /// </summary>
    public class BleProvider : DeviceProviderBase, IBleProvider
    {
        private readonly List<string> _preferredBssids = new List<string>();

        public BleProvider(ILogHelper logHelper) : base(DeviceProviderId.BluetoothLe, logHelper)
        {
        }

        public bool IncludeSmb { get; set; }

        public bool IncludeUnnamed { get; set; }

        public bool IncludeNonWifiSetup { get; set; }

        public int RssiLimit { get; private set; } = int.MinValue;

        public Task<BleUtils.SupportState> IsSupported(bool refresh)
        {
            return Task.FromResult(BleUtils.SupportState.NotSupported);
        }

        public void SetRssiLimit(int rssi)
        {
            RssiLimit = rssi;
        }

        public void AddPreferredBssid(string bssid)
        {
            if (!string.IsNullOrEmpty(bssid) && !_preferredBssids.Contains(bssid))
            {
                _preferredBssids.Add(bssid);
            }
        }

        /// <summary>
        /// The printer found with this id; a search here finds none.
        /// </summary>
        public IHpBleDevice GetBleDevice(Guid deviceId)
        {
            return null;
        }

        public IHpBleDevice GetBleDevice(DiscoveredDevice device)
        {
            return null;
        }

        protected override Task SearchAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
