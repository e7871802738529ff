/*
 * Runs printer setup checks against a device manager: it discovers printers over the network,
 * Wi-Fi access points and Bluetooth LE, validates Wi-Fi keys, queries a printer's IP settings, and
 * runs its internet diagnostics. Each discovery method follows the same pattern: it subscribes a
 * handler to a provider, starts a search, polls with Task.Delay until a done flag, a count, a
 * deadline or a cancellation ends the wait, then stops the search and unsubscribes. Handlers fill
 * lists captured from the calling method. The exception is DiscoverPrinters, whose OnDeviceFound
 * handler writes into the shared _deviceList field. Device queries to the printer go through
 * DeviceOperationService, and several of them retry a bounded number of times.
 */
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Text;

namespace IXVEVO.SetupUtils
{
    /// <summary>
    /// Implements ISetupUtils. The checks that the constructor makes mean every instance holds
    /// non-null manager, connection helper, system utilities and logger references.
    /// </summary>
    public class SetupUtils : Abstractions.ISetupUtils
    {
        readonly IDeviceManager _deviceManager;

        readonly ILogHelper _logger;

        readonly IConnectionHelper _connectionHelper;

        readonly IHPSystemUtilities _sysUtils;

        /// <summary>
        /// Set in the constructor from sysUtils.WifiAdapter. The public WifiAdapter property is a
        /// separate member and is set to the same adapter.
        /// </summary>
        IWifiAdapter _wifiAdapter;

        /// <summary>
        /// Same adapter as _wifiAdapter, read once from the system utilities at construction and
        /// not refreshed afterwards.
        /// </summary>
        public IWifiAdapter WifiAdapter { get; private set; }

        /// <summary>
        /// Exposes the same IHPSystemUtilities instance that was passed to the constructor.
        /// </summary>
        public IHPSystemUtilities SystemUtilities { get; private set; }

        /// <summary>
        /// Results of the most recent DiscoverPrinters call. DiscoverPrinters clears this list and
        /// returns this same instance, so a later call empties the list an earlier caller received.
        /// </summary>
        List<SmartAppDeviceDataContract> _deviceList = new List<SmartAppDeviceDataContract>();

        public SetupUtils(IDeviceManager deviceManager, IConnectionHelper connectionHelper, IHPSystemUtilities sysUtils, ILogHelper logger)
        {
            // Each argument is checked before any field is assigned, so a failed construction
            // leaves no partial state.
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (deviceManager == null) throw new ArgumentNullException(nameof(deviceManager));
            if (connectionHelper == null) throw new ArgumentNullException(nameof(connectionHelper));
            if (sysUtils == null) throw new ArgumentNullException(nameof(sysUtils));

            _deviceManager = deviceManager;
            _logger = logger;
            _connectionHelper = connectionHelper;
            _sysUtils = sysUtils;
            // The adapter is read from sysUtils twice, once for the field and once for the
            // property; neither read is checked for null.
            _wifiAdapter = sysUtils.WifiAdapter;
            WifiAdapter = sysUtils.WifiAdapter;
            SystemUtilities = sysUtils;
        }


        /// <summary>
        /// Returns false for a null network. For encryption types other than WEP, WepTkip and
        /// AesCrypt (for example an open network), any key passes, because retValue starts as true.
        /// </summary>
        public bool ValidateSecurityKey(IWifiNetworkInfo currentNetworkInfo, string securityKey)
        {
            string validationDesc4Logging;
            bool retValue = false;
            if (currentNetworkInfo != null)
            {
                retValue = true;
                validationDesc4Logging = "valid";
                switch (currentNetworkInfo.EncryptionType)
                {
                    // WEP keys are either 5 or 13 ASCII characters, or 10 or 26 hex digits.
                    // "abcde" passes. "abcdefghij" fails: it has the hex length 10 but is not hex.
                    // A 12-character key fails with "bad length".
                    case WifiEncryptionType.Wep:
                        if (string.IsNullOrEmpty(securityKey))
                        {
                            retValue = false;
                            validationDesc4Logging = "invalid - empty password";
                        }
                        else if (securityKey.Length == 5 || securityKey.Length == 13)
                        {
                            // The 5/13 lengths are checked before the 10/26 lengths, and the two
                            // sets don't overlap, so each length reaches exactly one rule.
                            if (!IsAscii(securityKey))
                            {
                                retValue = false;
                                validationDesc4Logging = "invalid - 5/13/non-ascii";
                            }
                        }
                        else
                        {
                            if (securityKey.Length == 10 || securityKey.Length == 26)
                            {
                                if (!IsHex(securityKey))
                                {
                                    retValue = false;
                                    validationDesc4Logging = "invalid - 10/26/non-hex";
                                }
                            }
                            else
                            {
                                retValue = false;
                                validationDesc4Logging = "invalid - bad length";
                            }
                        }
                        break;

                    // WPA-style keys are an 8–63 character ASCII passphrase or exactly 64 hex
                    // digits. A 7-character key fails with "bad length". A 64-character key
                    // containing 'g' fails as non-hex.
                    case WifiEncryptionType.WepTkip:
                    case WifiEncryptionType.AesCrypt:
                        if (string.IsNullOrEmpty(securityKey))
                        {
                            retValue = false;
                            validationDesc4Logging = "invalid - empty password";
                        }
                        else if (securityKey.Length >= 8 && securityKey.Length <= 63)
                        {
                            if (!IsAscii(securityKey))
                            {
                                retValue = false;
                                validationDesc4Logging = "invalid - 8-63/non-ascii";
                            }
                        }
                        else
                        {
                            // Only lengths 0–7 and 64 and above reach this branch. Length 64 gets
                            // the hex check and every other length is rejected.
                            if (securityKey.Length == 64)
                            {
                                if (!IsHex(securityKey))
                                {
                                    retValue = false;
                                    validationDesc4Logging = "invalid - 64/non-hex";
                                }
                            }
                            else
                            {
                                retValue = false;
                                validationDesc4Logging = "invalid - bad length";
                            }
                        }
                        break;
                }
                // The trace line records the encryption type and the outcome text, never the key
                // itself.
                _logger?.LogInfo(LogLevel.Trace, () => $"ValidateSecurityKey - WifiEncryptionType={currentNetworkInfo.EncryptionType}, {validationDesc4Logging}");
            }
            else
            {
                _logger?.LogError($"ValidateSecurityKey - currentNetworkInfo was null!");
            }
            return retValue;
        }

        /// <summary>
        /// Discover printers
        /// </summary>
        /// <returns>The printers.</returns>
        /// <param name="providers">List of proverd to search through</param>
        /// <param name="smbOnly">If set to <c>true</c> smb only.</param>
        public async Task<List<SmartAppDeviceDataContract>> DiscoverPrinters(List<Guid> providers = null, bool smbOnly = false)
        {
            _logger?.LogEnter();
            if (providers == null)
            {
                providers = new List<Guid>
                {
                    DeviceProviderId.Bonjour,   // foundational
                    DeviceProviderId.Wsd,       // foundational
                    DeviceProviderId.Associated,// EWS
                    DeviceProviderId.IppUsb,    // foundational + USB-devices(ppdc)
                    DeviceProviderId.Usb,    // USB-devices (aka ws-usb-retina)
                };
            }

            // Clearing first means the returned list holds only devices reported during this
            // call's search.
            _deviceList.Clear();

            IDeviceDiscoveryService discoveryService = _deviceManager.DeviceDiscoveryService;
            // PreferIpV4 is set on the shared discovery service, and
            // RestoreDefaultProviderSettings below is not shown resetting it.
            discoveryService.PreferIpV4 = true;

            discoveryService.SetEnabledProviders(providers);
            // OnDeviceFound is subscribed only for the duration of this search and is removed
            // after StopSearch.
            discoveryService.DiscoveryEvent += OnDeviceFound;

            discoveryService.StartSearch();
            int count = 100;
            while (discoveryService.SearchActive && count-- > 0)
            {
                await Task.Delay(100);
            }
            discoveryService.StopSearch();
            discoveryService.DiscoveryEvent -= OnDeviceFound;
            // Puts the enabled-provider selection back to its defaults, so a later search that
            // does not set providers does not inherit this list.
            discoveryService.RestoreDefaultProviderSettings();

            if (smbOnly)
            {
                // The SMB filter runs after the search, so non-SMB devices are still validated by
                // OnDeviceFound before they are dropped here.
                _deviceList.RemoveAll(dev => dev.IsSmbDevice == false);
            }

            _logger?.LogExit(() => $"DiscoverPrinters Count:{_deviceList.Count()}");

            return _deviceList;
        }

        /// <summary>
        /// Find beaconing printers uses discovery to find any beaconing printers
        /// alternate method would be to scan for ssid
        /// </summary>
        /// <returns>List of beaconing printers</returns>
        public async Task<List<SmartAppDeviceDataContract>> FindBeaconingPrinters(string ssid, bool includeSmb = false, bool smbOnly = false,System.Threading.CancellationTokenSource cts = null)
        {
            _logger?.LogEnter(() => $"FindBeaconingPrinters ssid:{ssid}, includeSmb:{includeSmb}, smbOnly:{smbOnly}");
            bool checkCurrentWifi = false;
            // check current SSID
            string localSsid = ssid;
            if (!string.IsNullOrEmpty(ssid))
            {
                // Lower-cased; the comparison below ignores case.
                localSsid = ssid.ToLower();
                checkCurrentWifi = true;
                _logger?.LogInfo(() => "FindBeaconingPrinters : local wifi is " + localSsid);
            }

            List<SmartAppDeviceDataContract> wifiDevices = new List<SmartAppDeviceDataContract>();

            // The cast yields null if the registered provider does not implement
            // IWifiDeviceProvider, and then the search is skipped.
            IWifiDeviceProvider wifiProvider = _deviceManager?.DeviceDiscoveryService.GetRegisteredProvider(DeviceProviderId.WiFiAP) as IWifiDeviceProvider;

            if (wifiProvider != null)
            {
                bool done = false;
                // The handler captures done and wifiDevices. The polling loop below reads done to
                // stop waiting once the provider reports SearchStopped.
                ProviderDiscoveryEventHandler handler = (o, args) =>
                {
                    // Ignores events raised by any provider other than WiFiAP.
                    if (o is IDeviceProvider && ((IDeviceProvider)o).ProviderGuid != DeviceProviderId.WiFiAP)
                        return;

                    if (args?.Kind == DeviceDiscoveryEventKind.SearchStopped)
                    {
                        done = true;

                        // Enrich the IXVEVO model name and series name information using the following naming convention:
                        // "IXVEVO [ModelName]" and "IXVEVO [SeriesName]"
                        if(wifiDevices.Count > 0)
                        {
                            foreach (var wifiDevice in wifiDevices)
                            {
                                // Adds the "IXVEVO " prefix only when neither vendor prefix is
                                // already present, so running this again does not prefix twice.
                                // For example, "X100" becomes "IXVEVO X100".
                                if (!string.IsNullOrEmpty(wifiDevice.ModelName) &&
                                        !wifiDevice.ModelName.StartsWith("IXVEVO") &&
                                            !wifiDevice.ModelName.StartsWith("Velvito"))
                                {
                                    wifiDevice.ModelName = "IXVEVO " + wifiDevice.ModelName;
                                }
                                // Series names starting with "UNSUPPORTED" are left unprefixed as
                                // well, so that marker stays at the start of the name.
                                if (!string.IsNullOrEmpty(wifiDevice.ModelSeriesName) &&
                                        !wifiDevice.ModelSeriesName.StartsWith("UNSUPPORTED")  &&
                                            !wifiDevice.ModelSeriesName.StartsWith("IXVEVO") &&
                                                !wifiDevice.ModelSeriesName.StartsWith("Velvito"))
                                {
                                    wifiDevice.ModelSeriesName = "IXVEVO " + wifiDevice.ModelSeriesName;
                                }
                            }
                        }
                    }
                    else if (args?.Kind == DeviceDiscoveryEventKind.DeviceFound)
                    {
                        _logger?.LogInfo(()=> $"WifiAP DeviceFound device:{args.Device.ToString()} wifiMode:{ args.Device.WiFi?.Mode} wifi:{ args.Device.WiFi?.Ssid}", true);

                        if (args?.Device != null)
                        {
                            // With smbOnly set, non-SMB devices are dropped here as they arrive,
                            // rather than filtered afterwards.
                            AddBeaconingToCollection(wifiDevices, args.Device, smbOnly);
                        }
                        else
                        {
                            _logger?.LogInfo(() => "WifiAP DeviceFound dev is not beaconing");
                        }
                    }
                };

                wifiProvider.IncludeSmb = includeSmb;
                // Wi-Fi Direct is turned off for this search. FindWifiDirectPrinters turns it on
                // only for its own search.
                wifiProvider.IncludeWifiDirect = false;
                wifiProvider.DeviceDiscoveryEvent += handler;
                wifiProvider.StartSearch(); // there is no call to kick search for discovered so it will
                                            // end after it's search policy expire (time or number of search loops), or time/count for response for each is hit

                int count = 100;
                // Waits at most about 10 seconds (100 polls of 100 ms). It stops earlier on
                // SearchStopped or when cts is cancelled.
                while (!done && count-- > 0 && ((cts == null || (cts != null && cts.IsCancellationRequested == false))))
                {
                    await Task.Delay(100);
                }
                wifiProvider.StopSearch();

                wifiProvider.DeviceDiscoveryEvent -= handler;

                if (checkCurrentWifi)
                {
                    foreach (var wifiDevice in wifiDevices)
                    {
                        // localSsid is already lower-cased, and the comparison ignores case as
                        // well, so "MyNet" and "mynet" both count as the current network.
                        wifiDevice.Discovery.WiFi.Info.IsCurrentWifiNetwork = string.Equals(wifiDevice.Discovery.WiFi.Ssid, localSsid, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            _logger?.LogExit(() => $"FindBeaconingPrinters count:{wifiDevices.Count()}");

            return wifiDevices;
        }

        /// <summary>
        /// Matches BLE beacons to networks already in beaconingPrintersList and adds new beaconing
        /// printers to that same list, which is mutated in place. Returns true if any beacon
        /// matched or was added. Throws NotSupportedException when the BLE provider is missing or
        /// reports anything other than Supported.
        /// </summary>
        public async Task<bool> FindBeaconingBlePrinters(List<SmartAppDeviceDataContract> beaconingPrintersList, bool includeSmb = false, bool smbOnly = false, bool includeNonWifiSetup = false,System.Threading.CancellationTokenSource cts = null)
        {

            _logger?.LogEnter(() => $"FindBeaconingBlePrinters start bcn:{beaconingPrintersList?.Count}, includeSmb:{includeSmb}, smbOnly:{smbOnly}, includeNonWifiSetup:{includeNonWifiSetup}");

            IBleProvider bleProvider = (_deviceManager?.DeviceDiscoveryService?.GetRegisteredProvider(DeviceProviderId.BluetoothLe)) as IBleProvider;

            BleUtils.SupportState supportState = (bleProvider != null) ? await bleProvider.IsSupported(true) : BleUtils.SupportState.NotSupported;
            if (supportState != BleUtils.SupportState.Supported)
            {
                throw new NotSupportedException($"BLE not supported {supportState}");
            }

            // Only entries whose AwcType is awc_barcelona or awc_sf_sapphire are matched against
            // beacons. Their SSIDs become the set that can end the search early.
            var awc3NetworksList= beaconingPrintersList?.Where(d => d.Discovery.WiFi.AwcType == IXVEVO.Jarvis.Discovery.DeviceSsidChecker.AwcVersion.awc_barcelona || d.Discovery.WiFi.AwcType == IXVEVO.Jarvis.Discovery.DeviceSsidChecker.AwcVersion.awc_sf_sapphire).ToList();
            bool foundAny= false;
            bool foundAllKnownSsids= false;
            var knownSsidsToFind = awc3NetworksList?.Select(d => d.Discovery.WiFi.Ssid).ToList();

            // The handler runs once per event and captures foundAny, foundAllKnownSsids and both
            // lists. The wait loop below reads foundAllKnownSsids.
            ProviderDiscoveryEventHandler handler = (o, args) =>
            {
                if (o is IDeviceProvider && ((IDeviceProvider)o).ProviderGuid != DeviceProviderId.BluetoothLe)
                    return;

                if (args.Kind == DeviceDiscoveryEventKind.DeviceFound)
                {
                    if (args.Device == null) // probably never happens
                    {
                        return;
                    }
                    _logger?.LogInfo(() => $"BLE DeviceFound bl:{args.Device.Bluetooth.DeviceId} wifi:{ args.Device.WiFi?.Ssid}",true);

                    // When the beacon reports an SSID, the match is by exact SSID. Otherwise the
                    // match is by BSSID: "AA:BB:CC:DD:EE:FF" becomes "aabbccddeeff", and an entry
                    // matches when the lower-cased BLE device id contains that text.
                    SmartAppDeviceDataContract existing = (!string.IsNullOrEmpty(args.Device.WiFi.Ssid)) ? awc3NetworksList?.FirstOrDefault(d => args.Device.WiFi.Ssid.Equals(d.Discovery.WiFi.Ssid)) :
                                                                                    awc3NetworksList?.FirstOrDefault(d =>   {
                                                                                                                                if (d.Discovery.WiFi.Info?.BSSID!=null && args.Device.Bluetooth?.DeviceId!=null)
                                                                                                                                { 
                                                                                                                                    return args.Device.Bluetooth.DeviceId.ToString().ToLower().Contains(d.Discovery.WiFi.Info.BSSID.Replace(":", "").ToLower()); 
                                                                                                                                }
                                                                                                                                return false;
                                                                                                                            });
                    if (existing != null)
                    {
                        foundAny = true;
                        _logger?.LogInfo(() => $"BLE beacon found {args.Device.Bluetooth.DeviceId} for {existing.Discovery.WiFi.Ssid}", true);
                        // Copies the beacon's Bluetooth id onto the matched entry, so the caller's
                        // list gains the BLE address that GetHpBleDevice later looks up.
                        existing.Discovery.Bluetooth.DeviceId=args.Device.Bluetooth.DeviceId;
                        knownSsidsToFind?.Remove(existing.Discovery.WiFi.Ssid);

                        // The flag is set only when a match empties the list. With no awc3
                        // networks to find, there is never a match, so the wait runs the full 25
                        // seconds unless it is cancelled.
                        if (0==knownSsidsToFind?.Count)
                        {
                            foundAllKnownSsids = true;
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(() => $"BLE beacon else {args.Device.ToString()} ssid:{ args?.Device?.WiFi?.Ssid}  awc:{args.Device.WiFi.AwcType} ble:{ args.Device.Bluetooth.DeviceId}");
                        // With includeNonWifiSetup, any unmatched beacon is added unless an entry
                        // with the same SSID already exists. foundAny is OR-ed, so a later
                        // filtered-out add does not reset it.
                        if (includeNonWifiSetup)
                        {
                            if (!beaconingPrintersList.Any(device => ((device!=null)&& (device.Discovery?.WiFi?.Ssid?.Equals(args.Device.WiFi.Ssid))==true))) {
                                foundAny |= AddBeaconingToCollection(beaconingPrintersList, args.Device, smbOnly);
                            } else {
                                _logger?.LogInfo(LogLevel.Verbose, ()=> $"not adding match found bleCount:{beaconingPrintersList.Count} {args.Device.ToString()}");
                            }
                        }else if (args.Device.WiFi.AwcType!=DeviceSsidChecker.AwcVersion.unknown)
                        {
                            if (!beaconingPrintersList.Any(device => ((device?.Discovery?.WiFi!=null) && device?.Discovery?.WiFi?.Ssid?.Equals(args.Device.WiFi.Ssid)==true ))) {
                                foundAny |= AddBeaconingToCollection(beaconingPrintersList, args.Device, smbOnly);
                            } else {
                                _logger?.LogInfo(LogLevel.Verbose, ()=> $"not adding match found bleCount:{beaconingPrintersList.Count} awc {args.Device.ToString()}");
                            }
                        }else {
                            // Beacons without SSID-based setup info are accepted only when the
                            // provider knows them as a BLE device with a Wi-Fi setup service and a
                            // non-empty name. Duplicates are detected by BLE address rather than
                            // SSID.
                            HpBleDevice hpBleDevice=bleProvider.GetBleDevice(args.Device.Bluetooth.DeviceId) as HpBleDevice;
                            if (hpBleDevice != null)
                            {
                                _logger?.LogInfo(() => "hpBleDevice name:" + hpBleDevice.Name + " address:"+ hpBleDevice.Address);
                                if (hpBleDevice.HasWifiSetupService && !string.IsNullOrEmpty(hpBleDevice.Name))
                                {
                                    if (!beaconingPrintersList.Any(device => ((device!=null) && ((device.Discovery?.Bluetooth.DeviceId!=null) && hpBleDevice.Address!=null)  && device.Discovery.Bluetooth.DeviceId.Equals(hpBleDevice.Address))))
                                    {
                                            foundAny |= AddBeaconingToCollection(beaconingPrintersList, hpBleDevice.Ddc, smbOnly);
                                    }
                                    else
                                    {
                                            _logger?.LogInfo(LogLevel.Verbose,()=> $"not adding match found ble bleCount:{beaconingPrintersList.Count} awc {args.Device.ToString()}");
                                    }
                                }else {
                                    _logger?.LogInfo(LogLevel.Verbose,()=> $"not adding not beaconing;");
                                }
                            }
                        }
                    }
                    return;
                }
            };

            try
            {
                // Provider settings are applied before subscribing and starting, so they govern
                // the whole search.
                bleProvider.SetRssiLimit(-60);
                bleProvider.IncludeSmb = includeSmb;
                bleProvider.IncludeUnnamed = includeNonWifiSetup;
                bleProvider.IncludeNonWifiSetup = includeNonWifiSetup;
                // A null beaconingPrintersList makes awc3NetworksList null, so this loop throws
                // before StartSearch. The catch below logs the exception and the method returns
                // false.
                foreach(var awc3Network in awc3NetworksList)
                {
                    bleProvider.AddPreferredBssid(awc3Network.Discovery.WiFi.Info.BSSID);
                }
                bleProvider.DeviceDiscoveryEvent += handler;
                bleProvider.StartSearch();
                // The deadline is 25 seconds of wall-clock time. Polling every 10 ms lets a
                // complete match, or a cancellation, end the wait quickly.
                DateTime searchEnd= DateTime.Now.AddSeconds(25); // search for X seconds
                while ((DateTime.Now.CompareTo(searchEnd)<0 && ((cts==null || (cts!=null && cts.IsCancellationRequested==false)))))
                {
                    await Task.Delay(10);
                    if (foundAllKnownSsids)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller still receives foundAny and
                // whatever entries were added before the failure.
                _logger?.LogException("FindBeaconingBlePrinters",ex);
            }
            finally
            {
                // Runs on every path, including exceptions, so the BLE search never keeps running
                // and the handler never stays attached after this method returns.
                bleProvider.StopSearch();
                bleProvider.DeviceDiscoveryEvent -= handler;
            }

            _logger?.LogExit(() => $"FindBeaconingBlePrinters count:{ beaconingPrintersList?.Count}");
            return foundAny;

        }

        /// <summary>
        /// Converts the discovered device and appends it, unless smbOnly is set and the device's
        /// Wi-Fi info is not SMB. Returns whether it was added, which callers OR into foundAny.
        /// </summary>
        private bool AddBeaconingToCollection(List<SmartAppDeviceDataContract> collection, DiscoveredDevice device, bool smbOnly)
        {
            _logger?.LogEnter(() => $"smbOnly:{smbOnly}");

            bool added = false;
            if ((!smbOnly || (smbOnly && device.WiFi.IsSmb)))
            {
                collection.Add(device.AsSmartAppDeviceDataContract());
                added = true;
            }
            _logger?.LogExit(() => $"added:{added}");
            return added;
        }

        /// <summary>
        /// Delegates the check to the device operation service. FindWifiDirectPrinters and
        /// CheckUsbOnlyDevice both rely on its meaning.
        /// </summary>
        public bool IsInvalidIpAddress(string printerIpAddress)
        {
            return _deviceManager.DeviceOperationService.IsInvalidIpAddress(printerIpAddress);
        }

        /// <summary>
        /// Discovers wifi direct printers.
        /// </summary>
        /// <returns>list of printers in AP mode</returns>
        /// <param name="setBeaconingPrintersList">where results are returned for beaconing printers</param>
        /// <param name="setDirectPrintersList">where results are returned for ones with AP Info/Direct mode but have no IP address</param>
        /// <param name="smbOnly">If set to <c>true</c> smb only.</param>
        public async Task<List<SmartAppDeviceDataContract>> FindWifiDirectPrinters(Action<List<SmartAppDeviceDataContract>> setBeaconingPrintersList, Action<List<SmartAppDeviceDataContract>> setDirectPrintersList, bool smbOnly = false)
        {
            _logger?.LogEnter();

            List<SmartAppDeviceDataContract> wifiDevices = new List<SmartAppDeviceDataContract>();
            List<SmartAppDeviceDataContract> dirPrintersList = new List<SmartAppDeviceDataContract>();
            List<SmartAppDeviceDataContract> bcnPrintersList = new List<SmartAppDeviceDataContract>();

            bool done = false;

            IWifiDeviceProvider wifiProvider = _deviceManager.DeviceDiscoveryService?.GetRegisteredProvider(DeviceProviderId.WiFiAP) as IWifiDeviceProvider;

            if (wifiProvider != null)
            {
                // Unlike FindBeaconingPrinters, this handler prefixes model names as each device
                // arrives, so every returned device is enriched whether or not SearchStopped
                // arrives.
                ProviderDiscoveryEventHandler handler = (o, args) =>
                {
                    if (o is IDeviceProvider && ((IDeviceProvider)o).ProviderGuid != DeviceProviderId.WiFiAP)
                        return;

                    if (args != null && args.Kind == DeviceDiscoveryEventKind.SearchStopped)
                    {
                        done = true;
                        return;
                    }
                    if (args?.Device != null)
                    {
                        SmartAppDeviceDataContract smartAppDevice = args.Device.AsSmartAppDeviceDataContract();

                        if (smartAppDevice != null)
                        {
                            // Enrich the IXVEVO model name and series name information using the following naming convention:
                            // "IXVEVO [ModelName]" and "IXVEVO [SeriesName]"
                            if (!string.IsNullOrEmpty(smartAppDevice.ModelName) &&
                                    !smartAppDevice.ModelName.StartsWith("IXVEVO") &&
                                        !smartAppDevice.ModelName.StartsWith("Velvito"))
                            {
                                smartAppDevice.ModelName = "IXVEVO " + smartAppDevice.ModelName;
                            }
                            if (!string.IsNullOrEmpty(smartAppDevice.ModelSeriesName) &&
                                    !smartAppDevice.ModelSeriesName.StartsWith("UNSUPPORTED") &&
                                        !smartAppDevice.ModelSeriesName.StartsWith("IXVEVO") &&
                                            !smartAppDevice.ModelSeriesName.StartsWith("Velvito"))
                            {
                                smartAppDevice.ModelSeriesName = "IXVEVO " + smartAppDevice.ModelSeriesName;
                            }
                        }
                        wifiDevices.Add(smartAppDevice);

                        // A device goes into the beaconing list or the direct list, never both,
                        // and it always goes into wifiDevices.
                        if (args.Device.WiFi.Mode == DeviceSsidChecker.WirelessMode.beaconing)
                        {
                            bcnPrintersList.Add(smartAppDevice);
                        }
                        else if (args.Device.WiFi.Mode == DeviceSsidChecker.WirelessMode.AP_Info)
                        {
                            // An AP_Info device counts as a direct printer only when its address
                            // is invalid. A device that already has a usable IP address is
                            // returned only in wifiDevices.
                            if (this.IsInvalidIpAddress(smartAppDevice.IpAddress))
                            {
                                dirPrintersList.Add(smartAppDevice);
                            }
                        }
                    }
                };

                // Wi-Fi Direct is enabled on the shared provider for this search only, and is
                // switched off again after StopSearch.
                wifiProvider.IncludeWifiDirect = true;

                wifiProvider.DeviceDiscoveryEvent += handler;
                wifiProvider.StartSearch(); // there is no call to kick search for discovered so it will
                                            // end after it's search policy expire (time or number of search loops), or time/count for response for each is hit

                int count = 100;

                // wait 15.0 seconds for device network setup up
                while (!done && count-- > 0)
                {
                    // 100 polls of 150 ms give the 15-second limit. A SearchStopped event ends the
                    // wait sooner.
                    await Task.Delay(150);
                }
                wifiProvider.StopSearch();
                wifiProvider.DeviceDiscoveryEvent -= handler;

                wifiProvider.IncludeWifiDirect = false;
            }

            // remove any devices which have implemented smb discovery
            if (smbOnly)
            {
                // Only the beaconing list is SMB-filtered. The returned list and the direct list
                // keep non-SMB devices.
                bcnPrintersList.RemoveAll(dev => dev.IsSmbDevice == false);
            }

            setBeaconingPrintersList?.Invoke(bcnPrintersList);
            setDirectPrintersList?.Invoke(dirPrintersList);
            _logger?.LogExit(() => $"FindWifiDirectPrinters wifiDevices.Count:{ wifiDevices.Count} bcn.Count:{ bcnPrintersList.Count} wfdir.Count:{ dirPrintersList.Count}");
            return wifiDevices;
        }

        /// <summary>
        /// Checks whether printer only supports USBIP1.
        /// </summary>
        /// <returns>true - printer only supports USBIP1</returns>
        /// <param name="ddc">device with only usb support.</param>
        /// <param name="setPrinterIPAddress">if get ip address print that address </param>
        public async Task<bool> CheckUsbOnlyDevice(DeviceDataContract ddc, Action<string> setPrinterIPAddress)
        {
            _logger?.LogEnter();

            bool isUSBOnly = true;
            List<ConnectivityPortType> connectivityPorts = new List<ConnectivityPortType>()
            { ConnectivityPortType.Wireless, ConnectivityPortType.WirelessDirect, ConnectivityPortType.Ethernet, ConnectivityPortType.EthernetMultiPort };
            List<IPSettings> setIpSettingsList = null;

            int count = 5;
            var succeeded = false;
            string printerIpAddress = string.Empty;
            while (!succeeded && count-- > 0)
            {
                // The service returns the settings through the callback, so setIpSettingsList
                // holds the latest attempt's list.
                succeeded = await _deviceManager.DeviceOperationService.GetIPSettings(ddc, connectivityPorts, value => setIpSettingsList = value);
                if (succeeded && setIpSettingsList != null && setIpSettingsList.Count > 0)
                {
                    foreach (var setting in setIpSettingsList)
                    {
                        // Only connected entries can supply an address, but disconnected entries
                        // still clear isUSBOnly below, based on their port type.
                        if (setting.IsConnected == true)
                        {
                            bool foundIPv4 = false;
                            if (setting.IPv4Settings != null && setting.IPv4Settings.IsEnabled == true)
                            {
                                // A valid IPv4 address wins for this entry, and the IPv6 check is
                                // skipped. setPrinterIPAddress must be non-null whenever an
                                // address is found.
                                if (!string.IsNullOrEmpty(setting.IPv4Settings.IPv4Address?.IPv4Address))
                                {
                                    bool invalid = this.IsInvalidIpAddress(setting.IPv4Settings.IPv4Address.IPv4Address);
                                    if (invalid == false)
                                    {
                                        printerIpAddress = setting.IPv4Settings.IPv4Address.IPv4Address;
                                        setPrinterIPAddress.Invoke(printerIpAddress);
                                        foundIPv4 = true;
                                    }
                                }
                            }

                            if (!foundIPv4 && setting.IPv6Settings != null && setting.IPv6Settings.IsEnabled == true)
                            {
                                if (!string.IsNullOrEmpty(setting.IPv6Settings.IPv6Addresses?.FirstOrDefault()?.IPv6Address))
                                {
                                    // Only the first IPv6 address is considered. Link-local fe80::
                                    // addresses are skipped, because they cannot identify the
                                    // printer beyond its local link.
                                    if (!setting.IPv6Settings.IPv6Addresses[0].IPv6Address.ToLower().StartsWith("fe80::"))
                                    {
                                        printerIpAddress = setting.IPv6Settings.IPv6Addresses[0].IPv6Address;
                                        setPrinterIPAddress.Invoke(printerIpAddress);
                                    }
                                }

                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Warning, () => $"CheckUsbOnlyDevice ipSettings.IsConnected is false for {setting.ConnectivityPort}");
                        }
                        
                        // Any of the four requested port types clears the flag. Since only those
                        // types are requested, any returned entry means the printer is not
                        // USB-only.
                        if (setting.ConnectivityPort == ConnectivityPortType.Ethernet || setting.ConnectivityPort == ConnectivityPortType.EthernetMultiPort)
                        {
                            isUSBOnly = false;
                        }
                        
                        if (setting.ConnectivityPort == ConnectivityPortType.WirelessDirect  ||
                            setting.ConnectivityPort == ConnectivityPortType.Wireless)
                        {
                            isUSBOnly = false;
                        }
                    }
                }
            }
            _logger?.LogExit(() => $"ret {isUSBOnly} printerIpAddress:{printerIpAddress}");
            return isUSBOnly;

        }

        /// <summary>
        /// Determines whether is invalid IP address the specified printerUuid.
        /// </summary>
        /// <returns><c>true</c> if is invalid IP address the specified printerUuid; otherwise, <c>false</c>.</returns>
        /// <param name="printerUuid">Printer uuid.</param>
        public bool IsInvalidUuid(string printerUuid)
        {
            if (!string.IsNullOrEmpty(printerUuid))
            {
                return printerUuid == Guid.Empty.ToString();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Finds the wifi networks discovered from printer.
        /// </summary>
        /// <returns>The wifi networks return the list of wifi networks.</returns>
        /// <param name="ddc">Printer device.</param>
        public async Task<List<IWifiNetworkInfo>> FindWifiNetworksOverBle(DeviceDataContract ddc)
        {

            _logger?.LogEnter("");

            List<IWifiNetworkInfo> availableNetworks = new List<IWifiNetworkInfo>();
            IHpBleDevice bleDevice;


            if (ddc != null)
            {
                bleDevice = GetHpBleDevice(ddc);
                if (bleDevice == null)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // A single 60-second token covers both starting the scan and waiting for its results,
            // so the whole exchange is bounded together.
            CancellationTokenSource cts = new CancellationTokenSource(60*1000);
            if (await bleDevice.InitiateWifiScanning(cts.Token).ConfigureAwait(false))
            {
                // Networks are appended one by one through the callback as the printer reports
                // them.
                await bleDevice.WaitForWifiScan(nw => availableNetworks.Add(nw),cts.Token).ConfigureAwait(false);
            }

            _logger?.LogExit(() => $"ret availableNetworks.Count:{availableNetworks?.Count}");

            return availableNetworks;
        }

        /// <summary>
        /// Performs the internet diagnostics.
        /// </summary>
        /// <returns><c>true</c>, if successful diagnostics result.Status == NetworkDiagnosticsStatus.Success.</returns>
        /// <param name="ddc">Printer device.</param>
        /// <param name="setStatus">Lamba to return status</param>
        public async Task<bool> PerformInternetDiagnostics(DeviceDataContract ddc, Action<NetworkDiagnosticsStatus> setStatus, Action<StringResponseResult> setResponseBefore, Action<StringResponseResult> setResponseAfter)
        {
            _logger?.LogEnter(()=>$"IsSmbDevice: {ddc.IsSmbDevice}");

            StringResponseResult response1=null;
            StringResponseResult response2 = null;
            NetworkDiagnosticsStatus status=0;
            int resultAgeinSeconds = 0;
            bool success = false;

            // The service reports its results through three callbacks, which fill the local
            // response, status and result age.
            success = await this._deviceManager.DeviceOperationService.GetInternetDiagnostics(ddc,
                                                                    r => response1 = r,
                                                                    s => status = s,
                                                                    t => resultAgeinSeconds = t
                                                                    );

            if (success && response1!=null && response1.StatusCode == 200)
            {
                setResponseBefore(response1);
                _logger?.LogInfo(LogLevel.Verbose,()=> $"First GetInternetDiagnostics() succeeded, status: {status}");
                // A stored Success result is reused. No new run is started, and setResponseAfter
                // then receives null.
                if (status!= NetworkDiagnosticsStatus.Success)
                {
                    response2 = null;

                    success = await this._deviceManager.DeviceOperationService.InitiateInternetDiagnostics(ddc,
                                                                                                    r => response2=r);

                    if (success && response2 != null && response2.StatusCode == 200)
                    {
                        // Resetting status and response2 ensures that the values reported at the
                        // end come from polling, not from the initiation call.
                        response2 = null;
                        status = 0;
                        bool done = false;
                        // Pre-decrement gives up to 49 polls at 2 seconds each, about 98 seconds.
                        // Polling stops once the diagnostics are no longer in progress, or on a
                        // failed call.
                        for (int count = 50; (!done && --count > 0);)
                        {
                            await Task.Delay(2000);
                            success =await this._deviceManager.DeviceOperationService.GetInternetDiagnostics(ddc,
                                                                                                        r=>response2=r,
                                                                                                        s=>status=s,
                                                                                                        t=>resultAgeinSeconds=t);

                            string resp = (response2 != null) ? $"retries:{count} statusCode: {response2.StatusCode} status:{status}" : "response2: null";
                            if (success)
                            {
                                // If all polls finish while the run is still Pending, success
                                // stays true, and setStatus receives Pending.
                                if (status != NetworkDiagnosticsStatus.Initialize && status != NetworkDiagnosticsStatus.Pending)
                                {
                                    done = true;
                                }
                                _logger?.LogInfo(LogLevel.Verbose,()=> $"GetInternetDiagnostics: {resp} done:{done}");
                            }
                            else
                            {
                                done = true;
                                _logger?.LogError(()=> $"Second GetInternetDiagnostics() failed. success: {success}, {resp}, status: {status}");
                            }
                        }
                    }
                    else
                    {
                        string resp = (response2 != null) ? $"statusCode: {response2.StatusCode}" : "response2: null";
                        _logger?.LogError(()=>$"InitiateInternetDiagnostics() failed. success: {success}, {resp}");
                    }
                }
                else
                {
                    _logger?.LogInfo(()=> $"InitiateInternetDiagnostics() not performed. status: {status}, resultAge: { resultAgeinSeconds}");
                }
            }
            else
            {
                string resp = (response1 != null) ? $"statusCode: {response1.StatusCode}" : "response1: null";
                _logger?.LogError(()=>$"First GetInternetDiagnostics() failed. success: {success}, {resp}, status: {status}");
            }

            // On every path the status reported here is the last one seen, which is the first
            // read's status when no new run was started.
            setStatus(status);
            setResponseAfter(response2);
            _logger?.LogExit(()=> $"success: {success}, status: {status}");

            return success;
        }


        /// <summary>
        /// Handles DiscoverPrinters events. It keeps only found devices that are network-connected,
        /// USB-connected or beaconing, and that GetProductCharacteristics accepts. Because this
        /// handler is async void, exceptions other than those caught below are not returned to
        /// DiscoverPrinters, and an add can land after an await.
        /// </summary>
        private async void OnDeviceFound(object sender, DeviceDiscoveryServicesEventArgs args)
        {
            if (args.Kind != DeviceDiscoveryServicesEventKind.DeviceFound)
                return;

            if (args.Device == null)
                return;

            SmartAppDeviceDataContract discoveredDevice = args.Device.AsSmartAppDeviceDataContract();
            if (discoveredDevice.IsNetworkConnected == false && discoveredDevice.IsUsbConnected == false &&
                    discoveredDevice.Discovery.WiFi.Mode != DeviceSsidChecker.WirelessMode.beaconing)
            {
                return;
            }
            // Network devices are logged by network address, and all other devices by USB address.
            var deviceAddress = (discoveredDevice.IsNetworkConnected) ? discoveredDevice.Discovery.Network.Address : discoveredDevice.Discovery.Usb.Address;

            // Devices that product lookup rejects are dropped, so _deviceList only holds devices
            // the manager recognises as valid printers.
            bool validPrinter = await _deviceManager.GetProductCharacteristics(discoveredDevice, discoveredDevice.ModelName, false);

            if (!validPrinter)
            {
                _logger?.LogInfo(LogLevel.Trace, () => $"** ignoring discoveredDevice {discoveredDevice}");
                return;
            }

            _logger?.LogInfo(LogLevel.Trace, () => $"OnDeviceFound ip:{deviceAddress}  model:{ args.Device.ModelName} isOnline:{ args.Device.IsOnline}");

            try
            {
                // Duplicates are judged by comparing each stored contract with the raw discovered
                // device through Equals.
                if (_deviceList.FirstOrDefault(d => d.Equals(args.Device)) == null)
                {
                    _logger?.LogInfo(LogLevel.Trace, () => $"OnDeviceFound Posting {deviceAddress} {args.Device.ModelName}");
                    _deviceList.Add(discoveredDevice);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger?.LogException("OnDeviceFound caught exception", ex);
            }
        }

        bool IsAscii(string s)
        {
            // UTF-8 uses one byte per character only for characters below 128. For example, "café"
            // has 4 characters but 5 bytes, so it is rejected.
            return Encoding.UTF8.GetByteCount(s) == s.Length;
        }

        public bool IsHex(string test)
        {
            // The whole string must be one or more hex digits, so an empty string fails. "0a1B"
            // passes and "0g" fails.
            return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        }
        /// <summary>
        /// Throws when no BLE provider is registered. Returns null when the device's Bluetooth id
        /// does not map to an IHpBleDevice.
        /// </summary>
        IHpBleDevice GetHpBleDevice(DeviceDataContract device)
        {
            IBleProvider bleProvider = (_deviceManager?.DeviceDiscoveryService.GetRegisteredProvider(DeviceProviderId.BluetoothLe)) as IBleProvider;
            if (bleProvider == null)
            {
                throw new InvalidOperationException("BleProvider is null");
            }
            IHpBleDevice hpBleDevice = bleProvider.GetBleDevice(device.Discovery.Bluetooth.DeviceId) as IHpBleDevice;

            return hpBleDevice;
        }

        /// <summary>
        /// Falls back to the manager's selected item when ddc is null. Up to 5 attempts, each
        /// followed by a 1-second delay even when it succeeds. The first successful call decides
        /// the answer, and every exception becomes false.
        /// </summary>
        public async Task<bool> PrinterHasEthernetPorts(DeviceDataContract ddc)
        {
            _logger.LogEnter("Check whether printer supports Ethernet");
            try
            {
                if (ddc == null)
                {
                    ddc = _deviceManager.SelectedItem;
                }
                List<IPSettings> IpSettingsList = null;
                List<ConnectivityPortType> connectivityPorts = new List<ConnectivityPortType>()
            { ConnectivityPortType.Wireless, ConnectivityPortType.WirelessDirect, ConnectivityPortType.Ethernet, ConnectivityPortType.EthernetMultiPort };

                bool succeeded = false;
                int count = 0;
                while (!succeeded && count < 5)
                {
                    count++;
                    succeeded = await _deviceManager.DeviceOperationService.GetIPSettings(ddc, connectivityPorts, value => IpSettingsList = value);
                    await Task.Delay(1000);
                    if (succeeded)
                    {
                        // A successful call that leaves the list null throws here, and the catch
                        // returns false. An empty list returns false. Only
                        // ConnectivityPortType.Ethernet returns true; EthernetMultiPort does not.
                        foreach (var setting in IpSettingsList)
                        {
                            if (setting.ConnectivityPort == ConnectivityPortType.Ethernet)
                            {
                                return true;
                            }
                        }
                        _logger.LogInfo(LogLevel.Trace, "No ethernet ports!");
                        return false;
                    }
                    _logger.LogInfo(LogLevel.Trace, "Retrying to get Adapters!");
                }
                if (!succeeded)
                {
                    _logger.LogError("PrinterHasEthernetPorts:GetIPSettings() time out. Trees are missing? Assuming it has only USB adapter");
                    return false;
                }
                return false;
            }
            catch(Exception ex)
            {
                _logger?.LogException("Exception while check ethernet port", ex);
                return false;
            }
        }

        /// <summary>
        /// Same lookup and retry pattern as PrinterHasEthernetPorts, but the answer is true when a
        /// wireless or Wi-Fi Direct port is listed.
        /// </summary>
        public async Task<bool> PrinterSupportsWifi(DeviceDataContract ddc)
        {
            _logger.LogEnter("Check whether printer supports Wifi");
            try
            {
                if (ddc == null)
                {
                    ddc = _deviceManager.SelectedItem;
                }
                List<IPSettings> IpSettingsList = null;
                List<ConnectivityPortType> connectivityPorts = new List<ConnectivityPortType>()
            { ConnectivityPortType.Wireless, ConnectivityPortType.WirelessDirect, ConnectivityPortType.Ethernet, ConnectivityPortType.EthernetMultiPort };

                bool succeeded = false;
                int count = 0;
                while (!succeeded && count < 5)
                {
                    count++;
                    succeeded = await _deviceManager.DeviceOperationService.GetIPSettings(ddc, connectivityPorts, value => IpSettingsList = value);
                    await Task.Delay(1000);
                    // Unlike the Ethernet check, a successful call with a null or empty list is
                    // retried. After 5 such attempts succeeded is true, and the method falls
                    // through to return false.
                    if (succeeded && IpSettingsList != null && IpSettingsList.Count > 0)
                    {
                        foreach (var setting in IpSettingsList)
                        {
                            if (setting.ConnectivityPort == ConnectivityPortType.WirelessDirect ||
                                setting.ConnectivityPort == ConnectivityPortType.Wireless)
                            {
                                return true;
                            }
                        }
                        _logger.LogInfo(LogLevel.Trace, "No Wifi Support!");
                        return false;
                    }
                    _logger.LogInfo(LogLevel.Trace, "Retrying to get Adapters!");
                }
                if (!succeeded)
                {
                    _logger.LogError("PrinterSupportsWifi:GetIPSettings() time out. Trees are missing? Assuming it has only USB adapter");
                    return false;
                }
                return false;
            }
            catch(Exception ex)
            {
                _logger?.LogException("Exception while checking wifi support", ex);
                return false;
            }
        }
    }
}
