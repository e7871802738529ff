/*
 * Collects installed printers by running one discovery search and returning the associated devices
 * it finds. GetInstalledDevicesAsync configures the shared discovery service, subscribes a local
 * handler, starts the search and waits until the handler cancels a token. The handler runs once
 * per event. It gathers UniqueDevice results into a temporary list, merging entries with the same
 * display name. On DiscoveryComplete it filters that list into the result. CheckAndUpdateName
 * normalizes model names on each unique device before it is stored.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Definitions;
using System.Linq;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.SmartAppVm
{
    /// <summary>
    /// Helper for device manager associated provider interactions.
    /// </summary>
    public static class AssociatedProvider { 

        /// <summary>
        /// Held for the whole of GetInstalledDevicesAsync, so only one search at a time changes the
        /// shared discovery service settings and handler list.
        /// </summary>
        private static readonly AsyncLock _macAssociatedProviderLock = new AsyncLock();
        /// <summary>
        /// The handler is async void and can run for several events at once, so this lock keeps
        /// UniqueDevice merging and the DiscoveryComplete filtering from touching tempDevices at
        /// the same moment.
        /// </summary>
        private static readonly AsyncLock _macAssociatedProviderDevicesLock = new AsyncLock();

        /// <summary>
        /// Static initializers run in text order, so this field must stay above the dictionaries
        /// that read it; otherwise they would get TimeSpan.Zero.
        /// </summary>
        private static TimeSpan _discoveryTime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Each of the five providers searches for the same 5 seconds.
        /// </summary>
        private static Dictionary<Guid, TimeSpan> _providerDuration = new Dictionary<Guid, TimeSpan>
        {
            { DeviceProviderId.IppUsb, _discoveryTime },
            { DeviceProviderId.Usb, _discoveryTime },
            { DeviceProviderId.Associated, _discoveryTime },  // This is the new associated device provider.
            { DeviceProviderId.Bonjour, _discoveryTime },
            { DeviceProviderId.Wsd, _discoveryTime },
        };

        /// <summary>
        /// A zero delay starts all five providers together.
        /// </summary>
        private static Dictionary<Guid, TimeSpan> _providerDelayStart = new Dictionary<Guid, TimeSpan>
        {
            { DeviceProviderId.IppUsb, TimeSpan.Zero },
            { DeviceProviderId.Usb, TimeSpan.Zero },
            { DeviceProviderId.Associated, TimeSpan.Zero },  // This is the new associated device provider.
            { DeviceProviderId.Bonjour, TimeSpan.Zero },
            { DeviceProviderId.Wsd, TimeSpan.Zero }
        };

        /// <summary>
        /// Searches the providers for installed (associated) devices.
        /// </summary>
        /// <returns>List of <see cref="DiscoveredDevice"/>.</returns>
        /// <param name="deviceMgr">A device manager.</param>
        /// <param name="logHelper">A log helper. Default is null</param>
        public static async Task<List<DiscoveredDevice>> GetInstalledDevicesAsync(IDeviceManager deviceMgr, ILogHelper logHelper = null)
        {
            // The lock is released only after the handler is detached and defaults are restored,
            // so a queued caller always starts from a clean service.
            using (await _macAssociatedProviderLock.LockAsync())
            {
                logHelper?.LogEnter("", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                var tempDevices = new List<DiscoveredDevice>();
                var devices = new List<DiscoveredDevice>();
                // Local reference, cleared at the end so the method holds nothing after it
                // returns.
                IDeviceDiscoveryService ds = deviceMgr.DeviceDiscoveryService;
                // Canceled by the handler on DiscoveryComplete; this is the only thing that ends
                // the wait below.
                CancellationTokenSource discoveryTokenSource = new CancellationTokenSource();
                var discoveryToken = discoveryTokenSource.Token;
                // This local function captures tempDevices, devices and the token source, so each
                // call to the method gets its own state.
                async void DesktopDiscoveryServiceDiscoveryEvent(object o, DeviceDiscoveryServicesEventArgs args)
                {
                    logHelper?.LogInfo($"Got event {args.Kind}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                    // Events from a disabled provider are dropped. Events with no provider still
                    // go on to the checks below.
                    if(args.DeviceProvider != null && !args.DeviceProvider.IsEnabled) {
                        logHelper?.LogInfo($"Ignoring provider: {args.DeviceProvider.ProviderGuid}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                        return;
                    }

                    // This is the end of the search.
                    if (args.Kind == DeviceDiscoveryServicesEventKind.DiscoveryComplete)
                    {
                        using(await _macAssociatedProviderDevicesLock.LockAsync())
                        {
                            if (tempDevices != null)
                            {
                                foreach (var dev in tempDevices)
                                {
                                    // A device is kept only if it is associated and not connected
                                    // by both USB and network at once. Unassociated devices are
                                    // skipped without a log line.
                                    if (dev.IsAssociated && !(dev.IsNetworkConnected && dev.IsUsbConnected))
                                    {
                                        // The device is added only if this call returns true.
                                        // Otherwise it is logged as an error and left out of the
                                        // result.
                                        if (await deviceMgr.GetProductCharacteristics(dev.AsDeviceDataContract(), dev.ModelName, false, false, true))
                                        {
                                            logHelper?.LogInfo($"Adding {dev.DisplayName}, address:{dev.Address}, IsAssociated={dev.IsAssociated}, IsOnline={dev.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                                            devices.Add(dev);
                                        }
                                        else
                                        {
                                            logHelper?.LogError($"Failed to get ProductCharacteristics for {dev.DisplayName}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                                        }
                                    }
                                    else if (dev.IsNetworkConnected && dev.IsUsbConnected)
                                    {
                                        logHelper?.LogInfo($"Ignoring {dev.DisplayName} because it was both USB and Network connected", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                                    }
                                }
                            }
                            // Cancelling lets the awaiting method resume, so this must come after
                            // devices is filled.
                            discoveryTokenSource.Cancel(false);
                        }
                        return;
                    }

                    // Found devices are only logged; only UniqueDevice events add to the result.
                    if (args.Kind == DeviceDiscoveryServicesEventKind.DeviceFound)
                    {

                        DiscoveredDevice foundDevice = args.Device;
                        logHelper?.LogInfo($"FoundDevice: {foundDevice.DisplayName}, address:{foundDevice.Address}, IsAssociated={foundDevice.IsAssociated}, IsOnline={foundDevice.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                        return;
                    }

                    // Now we have a unique ip device:
                    if (args.Kind == DeviceDiscoveryServicesEventKind.UniqueDevice)
                    {
                        using(await _macAssociatedProviderDevicesLock.LockAsync())
                        {
                            DiscoveredDevice uniqueDevice = args.Device;
                            // Applies the brand-prefix and series-name rules before the device is
                            // matched or stored.
                            CheckAndUpdateName(uniqueDevice.AsDeviceDataContract());

                            logHelper?.LogInfo($"UniqueDevice: {uniqueDevice.DisplayName}, address:{uniqueDevice.Address}, IsAssociated={uniqueDevice.IsAssociated}, IsOnline={uniqueDevice.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                            // Matching uses string.Equals on DisplayName, which is exact and
                            // case-sensitive. "Printer A" and "printer a" become two entries.
                            DiscoveredDevice dm = tempDevices.FirstOrDefault((d) => { return d.DisplayName.Equals(uniqueDevice.DisplayName); });
                            if(dm != null) {
                                logHelper?.LogInfo($"Before InitializeFrom(args.Device) {uniqueDevice.DisplayName}, address:{uniqueDevice.Address}, IsAssociated={uniqueDevice.IsAssociated}, IsOnline={uniqueDevice.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                                // A device seen before is updated in place rather than added
                                // again, so tempDevices keeps one entry per display name.
                                dm.InitializeFrom(uniqueDevice, false);
                                logHelper?.LogInfo($"After InitializeFrom dm is now {dm.DisplayName}, address:{uniqueDevice.Address}, IsAssociated={dm.IsAssociated}, IsOnline={dm.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                            } else {
                                logHelper?.LogInfo($"Temporarily adding unique device {uniqueDevice.DisplayName}, address:{uniqueDevice.Address}, IsAssociated={uniqueDevice.IsAssociated}, IsOnline={uniqueDevice.IsOnline}", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");
                                tempDevices.Add(uniqueDevice);
                            }
                        }
                    }
                }

                // Restricts discovery to devices from these manufacturer names.
                ds.SetMfgFilters(new List<string> { "IXVEVO", "MellaDor" });
                ds.PreferIpV4 = true;
                // Resets the provider settings before the durations and delays are applied, so
                // leftovers from another caller do not change this search.
                ds.RestoreDefaultProviderSettings();
                ds.SetProviderDurations(_providerDuration);
                ds.SetProviderDelayStarts(_providerDelayStart);

                // Subscribed before StartSearch so no early event is missed.
                ds.DiscoveryEvent += DesktopDiscoveryServiceDiscoveryEvent;
                // If StartSearch returns false, the method skips the wait and returns an empty
                // list.
                if (ds.StartSearch())
                {
                    try
                    {
                        await discoveryToken;
                    }
                    catch (OperationCanceledException)
                    {
                        // Reached once the handler cancels the token; stops any providers that are
                        // still running.
                        ds.StopSearch();
                    }
                }


                // Detached so later searches on the same service do not call into this finished
                // handler.
                ds.DiscoveryEvent -= DesktopDiscoveryServiceDiscoveryEvent;
                // Puts back the default provider settings that the search overrode.
                ds.RestoreDefaultProviderSettings();
                ds = null;

                logHelper?.LogExit("", "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/CoreVm.Portable/AssociatedProvider.cs", "GetInstalledDevicesAsync");

                return devices;
            }
        }

        /// <summary>
        /// Check if the name is proper after callerintent or any other source, and fix up it if not valid
        /// </summary>
        /// <param name="ddc">A device to check name</param>
        public static void CheckAndUpdateName(DeviceDataContract ddc){
            // A blank or whitespace series name falls back to the unprefixed model name. For model
            // "X100" with no series, the series becomes "X100" and is then prefixed in its own
            // step below.
            if(string.IsNullOrWhiteSpace(ddc.ModelSeriesName)){
                ddc.ModelSeriesName = ddc.ModelName;
            } 

            // Names already starting with either brand prefix, compared ignoring case, are left as
            // is; e.g. "X100" becomes "IXVEVO X100", while "ixvevo X100" stays unchanged.
            if (!string.IsNullOrEmpty(ddc.ModelName) && !ddc.ModelName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) && !ddc.ModelName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase))
            {
                // Only non-empty names are prefixed, so a null ModelName stays null.
                ddc.ModelName = "IXVEVO " + ddc.ModelName;
            }
            // A series starting with "UNSUPPORTED" keeps its marker unprefixed. That test has no
            // ignore-case option, so "unsupported X" would still be prefixed.
            if (!string.IsNullOrEmpty(ddc.ModelSeriesName) && !ddc.ModelSeriesName.StartsWith("UNSUPPORTED") && !ddc.ModelSeriesName.StartsWith("IXVEVO ", StringComparison.OrdinalIgnoreCase) && !ddc.ModelSeriesName.StartsWith("Velvito", StringComparison.OrdinalIgnoreCase)) {
                ddc.ModelSeriesName = "IXVEVO " + ddc.ModelSeriesName;
            }
        }
    }
}
