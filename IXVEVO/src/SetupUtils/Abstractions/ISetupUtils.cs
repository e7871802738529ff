/*
 * Declares helpers for printer setup. They discover printers by provider, by beaconing, over BLE
 * or over Wi-Fi Direct. They also check a security key, IP address or UUID, list Wi-Fi networks
 * over BLE, probe for Ethernet ports and Wi-Fi support, and run internet diagnostics. Several
 * checks return Task<Boolean> and send their details back through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using IXVEVO.Jarvis.Definitions;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.SetupUtils.Abstractions
{
	public interface ISetupUtils
	{
        bool ValidateSecurityKey(IWifiNetworkInfo currentNetworkInfo, string securityKey);
		/// <summary>
		/// The flags default to false and cts to null, so a call can leave out all of them.
		/// </summary>
		Task<List<SmartAppDeviceDataContract>> DiscoverPrinters(List<Guid> providers, bool smbOnly = false);
		Task<List<SmartAppDeviceDataContract>> FindBeaconingPrinters(string ssid, bool includeSmb = false, bool smbOnly = false, CancellationTokenSource cts = null);
		/// <summary>
		/// This returns a Boolean, not a list; the caller passes beaconingPrintersList in.
		/// </summary>
		Task<Boolean> FindBeaconingBlePrinters(List<SmartAppDeviceDataContract> beaconingPrintersList, bool includeSmb = false, bool smbOnly = false, bool includeNonWifiSetup = false, CancellationTokenSource cts = null);
        /// <summary>
        /// Results can reach the caller through the two setter callbacks as well as through the
        /// returned list.
        /// </summary>
        Task<List<SmartAppDeviceDataContract>> FindWifiDirectPrinters(Action<List<SmartAppDeviceDataContract>> setBeaconingPrintersList, Action<List<SmartAppDeviceDataContract>> setDirectPrintersList, bool smbOnly=false);
		/// <summary>
		/// The printer's IP address comes back through setPrinterIPAddress, not through the Boolean
		/// result.
		/// </summary>
		Task<Boolean> CheckUsbOnlyDevice(DeviceDataContract ddc, Action<String> setPrinterIPAddress);
		bool IsInvalidIpAddress(string printerIpAddress);
		bool IsInvalidUuid(string printerUuid);

		Task<List<IWifiNetworkInfo>> FindWifiNetworksOverBle(DeviceDataContract ddc);
		IWifiAdapter WifiAdapter { get; }
		IHPSystemUtilities SystemUtilities { get; }

		Task<Boolean> PrinterHasEthernetPorts(DeviceDataContract ddc);
		Task<Boolean> PrinterSupportsWifi(DeviceDataContract ddc);
        /// <summary>
        /// The status and the before and after responses arrive through three separate callbacks;
        /// the Boolean is the only direct result.
        /// </summary>
        Task<Boolean> PerformInternetDiagnostics( DeviceDataContract ddc,
                                                  Action<NetworkDiagnosticsStatus> setStatus, 
                                                  Action<StringResponseResult> setResponseBefore, 
                                                  Action<StringResponseResult> setResponseAfter);
	}
}
