/*
 * Partial class members that react to device add and remove notifications, classify the current
 * printer by probing its CDM services, detect the host's Wi-Fi connection, and report a device
 * setup summary to telemetry. OnDeviceChangeMessage picks CurrentDevice from added devices and
 * prunes removed ones from the device manager's saved lists while holding a shared async lock.
 * CheckIfCdmPrinter and CheckIfCdmOnlyPrinter probe CurrentDevice or a passed device and set
 * member flags and device properties that later setup steps read. TrackOobeDeviceSetupResult maps
 * the current state, connection type and connection method to string fields, fills the tracker's
 * shared context, then sends, flushes and clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Ows;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeSetupHelper : IOobeSetupHelper
    {
        /// <summary>
        /// Runs as an event handler, so exceptions are caught and logged here rather than thrown to
        /// the caller. Added devices may update CurrentDevice and DiscoveredPrinterInfo. A removed
        /// device equal to PreviousDevice is taken out of the device manager's lists, and the app
        /// device list is saved. The Wi-Fi Direct flag is set only after the lock is released.
        /// </summary>
        public async void OnDeviceChangeMessage(object sender, DeviceChangedEventArgs e)
        {
            Logger?.LogEnter(() => $"{e.Type} {e.Device}");
            // Becomes true only for an Added event that arrives while IsDeviceInstalled is true,
            // and is read after the lock is released.
            var bJustInstalled = false;
            try
            {
                // we should avoid super high rate monitor and backend's call
                using (await _lock.LockAsync())
                {
                    if (e != null)
                    {
                        if (e.Type == DeviceChangedEventArgs.ChangeType.Added)
                        {
                            if (e.Device != null)
                            {
                                var newDevice = e.Device;
                                Logger?.LogInfo(LogLevel.Warning, () => ("oobeSetupHelper Handle " + NetworkPrinterDisplayName));

                                // A device whose model name contains the display name of the
                                // network printer being set up always replaces CurrentDevice, even
                                // when one is already chosen. Otherwise only the first added
                                // device is kept. For example, with display name "Model 4100", a
                                // device with model "Model 4100 series" replaces an earlier
                                // unrelated device.
                                if (!string.IsNullOrEmpty(NetworkPrinterDisplayName) && newDevice.ModelName.Contains(NetworkPrinterDisplayName))
                                {
                                    CurrentDevice = newDevice;
                                    DiscoveredPrinterInfo = newDevice;
                                }
                                else if (CurrentDevice == null)
                                {
                                    CurrentDevice = newDevice;
                                    DiscoveredPrinterInfo = newDevice;
                                }
                            }
                            // Checked whether or not e.Device was null, as long as the event type
                            // is Added.
                            if (IsDeviceInstalled == true)
                            {
                                bJustInstalled = true;
                            }
                        }

                        // Handled independently of the Added branch. Only the removal of the
                        // device that equals PreviousDevice is acted on.
                        if (e != null && e.Type == DeviceChangedEventArgs.ChangeType.Removed && e.Device != null)
                        {
                            var removedDevice = e.Device;
                            if (removedDevice == PreviousDevice)
                            {
                                // convert SmartAppDeviceDataContract from Device.Uuid
                                var recentDev = await DeviceManager.FindDeviceInAllRecents(removedDevice);
                                // If no matching recent entry is found, nothing is removed and
                                // nothing is saved.
                                if (recentDev != null)
                                {
                                    // in case like a recent device which is bonjour and http so-called enumed twice as well
                                    if (await DeviceManager.IsRecentDevice(recentDev))
                                    {
                                        // Recent devices are kept in AppUserDevices and other
                                        // devices in OtherUserDevices. AllUserDevices holds both,
                                        // so the entry is removed from it on either path.
                                        DeviceManager.AppUserDevices.Remove(recentDev);
                                        DeviceManager.AllUserDevices.Remove(recentDev);
                                    }
                                    else
                                    {
                                        DeviceManager.OtherUserDevices.Remove(recentDev);
                                        DeviceManager.AllUserDevices.Remove(recentDev);
                                    }

                                    // Empty collection when removing the device from collection AppUserDevices
                                    await DeviceManager.SaveApplicationDevicesAsync();
                                }
                            }
                        }
                    }
                }
                // Direct print enabling is requested only when an Added event came in while the
                // device was installed and Wi-Fi Direct is reported as disabled at this point.
                if (bJustInstalled && WifiDirectDisabled)
                {
                    ShouldSetDirectPrintEnabled = true;
                }
                
            }
            catch (Exception ex)
            {
                // Failures in the lock, device lookup or save are logged and swallowed, so the
                // event source never sees them.
                Logger?.LogException(ex);
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Determine Whether Oobe Flow Launched From DevicePicker Entry
        /// </summary>
        //If oobe popup is called from these locations then we dont want to pop up setup screens as user is intend to pick a printer.
        //case 1:DPBeaconingClickedEntry
        //case 2:DPDeviceClickedEntry
        //case 3:ExpiredBeaconFlow
        //case 4:DPEntryPoint
        //all others i.e first time installation,install,upgrade etc i.e all Setup flows should show this screen and user has to pick a printer like normal setup flows
        //so in our flows check launchFrom value and make bForce=false to skip setup flow screen
        /// <param name="launchFrom"></param>
        /// <returns></returns>
        public bool StartingFromDevicePicker(string launchFrom, bool bForce)
        {
            // When bForce is true the result is always false, so a forced launch shows the setup
            // screens wherever it came from.
            var isLaunchedFromDP = false;
            if (!bForce)
            {
                // Compares against enum member names produced by ToString, so the match is exact
                // and case-sensitive. For example, launchFrom "DPEntryPoint" with bForce false
                // returns true, while null or any other name returns false.
                if (launchFrom == OobeLaunchFrom.DPBeaconingClickedEntry.ToString() ||
                    launchFrom == OobeLaunchFrom.DPDeviceClickedEntry.ToString() ||
                    launchFrom == OobeLaunchFrom.ExpiredBeaconFlow.ToString() ||
                    launchFrom == OobeLaunchFrom.DPEntryPoint.ToString())
                {
                    isLaunchedFromDP = true;
                }
            }
            Logger.LogInfo(LogLevel.Info, () => $"oobe flow launched from {launchFrom} force:{bForce} isLaunchedFromDP:{isLaunchedFromDP}");
            return isLaunchedFromDP;
        }

        /// <summary>
        /// Check if current Device is CDM printer
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckIfCdmPrinter()
        {
            Logger?.LogEnter();
            // Service discovery below runs when this support probe succeeds or when the device is
            // not network connected. A networked device that fails the probe skips all further
            // steps and returns false.
            IsCdmPrinter = await DeviceManager.DeviceOperationService.IsCdmServiceSupported<IRemoteAuthHelper>(CurrentDevice);
            // Overwritten at several steps, so the final value depends on the last branch taken
            // rather than on a single call.
            var succeeded = false;
            if (IsCdmPrinter || !CurrentDevice.IsNetworkConnected)
            {
                ServicesDiscovery cdmObject = null;
                // The discovery document is handed back through the callback. cdmObject stays null
                // if the callback is never invoked.
                succeeded = await DeviceManager.DeviceOperationService.GetCdmServiceDiscoveryAsJson(CurrentDevice, value =>
                {
                    cdmObject = value;
                });
                // A non-empty service list sets IsCdmPrinter to true, even for an offline device
                // that failed the first probe. It also resets succeeded, which from here reflects
                // whether a cloud services entry was found.
                if (cdmObject != null && cdmObject.Services != null && cdmObject.Services.Count > 0)
                {
                    IsCdmPrinter = true;
                    var RegIotPairing = false;
                    succeeded = false;
                    // Each service is matched by a substring of its identifier. The cloud services
                    // entry sets the cloud flags and scans its links, and the firmware update
                    // entry marks firmware support. Other services are ignored.
                    foreach (var service in cdmObject.Services)
                    {
                        // printer has cloud service
                        if (service.ServiceGun.Contains("com.hp.cdm.service.cloudServices"))
                        {
                            // device support cloud services
                            succeeded = true;
                            IsCdmCloudServicePrinter = true;
                            CurrentDevice.IsCdmCloudServiceSupported = true;
                            if (service.Links != null && service.Links.Count > 0)
                            {
                                foreach (var link in service.Links)
                                {
                                    // the printer NEED make iot peering
                                    if (link.Rel.Contains("iotPairing"))
                                    {
                                        RegIotPairing = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (service.ServiceGun.Contains("com.hp.cdm.service.firmwareUpdate"))
                        {
                            CurrentDevice.IsCdmFirmwareUpdateServiceSupported = true;
                        }
                    }

                    // printer need iot pairing,if existed,ignore this error
                    if (RegIotPairing)
                    {
                        CloudPairingResult pairingObject = null;
                        // The first callback only logs the raw request and status code. The second
                        // delivers the parsed pairing object that is checked below.
                        var iotreturn = await DeviceManager.DeviceOperationService.GetIotPairing(CurrentDevice, (Action<JsonResponseResult>)(resp => Logger?.LogInfo(LogLevel.Info,()=> $"{resp?.Request} {resp?.StatusCode}"))
                            ,pairingObjValue =>
                        {
                            pairingObject = pairingObjValue;
                        });
                        // Only the RegisteredIoT state marks OWS as completed and the device as
                        // paired. Any other state or a failed call leaves both flags as they were
                        // and is only logged.
                        if (iotreturn && pairingObject.State == CloudPairingState.RegisteredIoT)
                        {
                            OwsCompleted = true;
                            CurrentDevice.IsCdmIotPaired = true;

                        }

                        Logger?.LogInfo(LogLevel.Warning, () => $"iotreturn: {iotreturn}, pairingObject:{pairingObject}");
                    }
                }
     
                // Falls back to a dedicated cloud support query when discovery found no cloud
                // services entry or did not run. succeeded becomes true here whatever the query
                // returns. IsCdmCloudServicePrinter is a member that this method never resets, so
                // a true value from an earlier call skips the fallback.
                if (!IsCdmCloudServicePrinter)
                {
                    succeeded = true;
                    IsCdmCloudServicePrinter = await DeviceManager.DeviceOperationService.IsCdmCloudServiceSupported(CurrentDevice);
                }

                // A printer that is still not cloud capable has its business model looked up from
                // its base64 postcard. An empty or whitespace postcard, or a missing cloud device
                // manager, skips the lookup and leaves PrinterBizModel unchanged.
                if (!IsCdmCloudServicePrinter)
                {
                    var postcardbase64 = await GetBase64Postcard(CurrentDevice);
                    if (!string.IsNullOrWhiteSpace(postcardbase64))
                    {
                        if (DeviceManager.CloudDeviceManager != null)
                        {
                            StringResponseResult resp = null;
                            // The response callback captures the raw reply so that a failed lookup
                            // can be recorded with its request path, status and payload.
                            var returnPairing = await DeviceManager.CloudDeviceManager?.GetBizModel(postcardbase64, string.Empty,
                                v => resp = v);
                            if (returnPairing != null)
                            {
                                // E2E and Flex map to their enum values and anything else maps to
                                // Unknown. The offer is copied whatever the model is.
                                if (returnPairing.Model == BizModelType.E2E)
                                    PrinterBizModel = BizModelEnum.E2E;
                                else if (returnPairing.Model == BizModelType.Flex)
                                {
                                    PrinterBizModel = BizModelEnum.Flex;
                                }
                                else
                                {
                                    PrinterBizModel = BizModelEnum.Unknown;
                                }

                                PrinterBizModelOffer = returnPairing.Offer;
                                //add here for bizmodel support
                                if (PrinterBizModel != BizModelEnum.Unknown)
                                {
                                    // A known business model also sets the device's PlsPlatform to
                                    // a fixed platform name.
                                    CurrentDevice.PlsPlatform = "gen2Yeti";
                                }
                            }
                            else
                            {
                                //track biz_model not support case.
                                var evt = new OwsEvent
                                    {
                                        Method = "GET", 
                                        Path = resp != null ? resp.Request : "",
                                        ResponseCode = resp?.StatusCode ?? -1, 
                                        ResponseHeaders = resp?.Headers,
                                        Description = "GetBizModelFailed",
                                        ResponsePayload = resp != null ? resp.Content : "", 
                                        Details = "printer TY has no FP"
                                    };
                                // When there is no result, the event is queued in
                                // EventsInSessionCreation. If no response was captured it uses
                                // fallback values: an empty path and payload and response code -1.
                                EventsInSessionCreation.Add(evt);
                            }
                        }
                    }
                 
                }
            }
            // Logs the final flags together with the device's platform and SMB status so the
            // classification outcome can be traced.
            Logger?.LogExit(() => $"ret {succeeded} IsCdmPrinter:{IsCdmPrinter} IsCdmCloudServicePrinter:{IsCdmCloudServicePrinter} PlsPlatform:{CurrentDevice?.PlsPlatform} IsSmbPrinter:{CurrentDevice?.IsSmbDevice} ");
            return succeeded;
        }

        /// <summary>
        /// Check if CDM-Only printer
        /// CDM-Only printer only support CdmProtocol
        /// </summary>
        /// <param name="device"></param>
        /// <param name="deviceManager"></param>
        /// <returns></returns>
        public async Task<bool> CheckIfCdmOnlyPrinter(SmartAppDeviceDataContract device, IDeviceManager deviceManager)
        {
            Logger?.LogEnter();
            // With a missing argument the flag is reset to false. Otherwise it is set from the
            // result of the identity probe, so a failed probe clears it.
            if (device == null || deviceManager == null)
            {
                IsCdmOnlyPrinter = false;
                Logger?.LogExit(()=> $"device:{device}, deviceManager:{deviceManager}");
                return IsCdmOnlyPrinter;
            }
            JsonResponseResult systemIdentityResult = null;
            // Both a success return and a delivered payload are needed. For example, a successful
            // call that never invokes the callback leaves systemIdentityResult null, so
            // IsCdmOnlyPrinter is false. The method returns that flag, not the raw success value.
            var succeeded = await deviceManager.DeviceOperationService.GetCdmSystemIdentity(device, value =>
            {
                systemIdentityResult = value;
            });

            //printer support cdm only,if cdm request get failed,we think it is not CDM-Only printer.
            IsCdmOnlyPrinter = succeeded && systemIdentityResult != null;
            Logger?.LogExit(()=> $"return {succeeded}, IsCdmOnlyPrinter:{IsCdmOnlyPrinter}");
            return IsCdmOnlyPrinter;
        }

        /// <summary>
        /// Returns true for the five WPA family values listed, from WPA up to WPA3 mixed, and false
        /// for any other value. It does no asynchronous work, so the task is already complete when
        /// it is returned.
        /// </summary>
        public async Task<bool> IsEntEncryption(WifiEncryptionType encryptionType)
        {
            var bRet = false;
            switch (encryptionType)
            {
                case WifiEncryptionType.Wpa:
                case WifiEncryptionType.Wpa2:
                case WifiEncryptionType.Wpa2Mixed:
                case WifiEncryptionType.Wpa3:
                case WifiEncryptionType.Wpa3Mixed:
                    bRet = true;
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Check if host device is connected to wifi network and updated connected network properties  
        /// </summary>
        public async Task<bool> CheckIfOnWifiNetwork()
        {
            Logger?.LogEnter();
            INetworkInfo network = null;
            var succeeded = false;
            // Takes the first connected profile that is Wi-Fi and whose SSID and profile name are
            // both not beacon networks. That profile's SSID and encryption type are stored in
            // ConnectedSsid and MappedEncryptionType.
            var connections = await WifiAdapter.GetConnectedProfiles();
            // With no connections, or none that match, ConnectedSsid and MappedEncryptionType keep
            // their previous values and false is returned.
            if (connections.Count > 0)
            {

                foreach (var con in connections)
                {
                    if (con.ProfileName == null)
                    {
                        // A null profile name is replaced with an empty string on the profile
                        // object itself, so the beacon check always receives a string.
                        con.ProfileName = "";
                    }
                    if (con.IsWifi && !IXVEVO.Jarvis.SysUtils.HPSystemUtilities_Base.IsBeaconNetwork(con.Ssid) && !IXVEVO.Jarvis.SysUtils.HPSystemUtilities_Base.IsBeaconNetwork(con.ProfileName))
                    {
                        Logger?.LogInfo(LogLevel.Info, () => "GetNewSsid IsBeaconNetwork:" + con.Ssid);
                        ConnectedSsid = con.Ssid;
                        MappedEncryptionType = con.EncryptionType;
                        network = con;
                        succeeded = true;
                        break;
                    }
                }

            }
            // succeeded and network are always set together in the loop, so the two checks agree.
            if (succeeded && network != null)
            {
                Logger?.LogExit("ret true");
                return true;
            }
            Logger?.LogExit("ret false");
            return false;
        }
        /// <summary>
        /// Builds one device setup summary event from the helper's current members. args supplies
        /// the onboarding type and sort id and may be null, in which case both fall back to
        /// defaults.
        /// </summary>
        async Task TrackOobeDeviceSetupResult(OobeExtCommandEventArgs args)
        {
            string result = null;
            // The seven listed completion states count as success. Every other state yields
            // "error_" followed by the state name, so result is never null after this switch.
            switch (_currentState)
            {
                case OobeProgressStates.OwsCmpltUsb:
                case OobeProgressStates.OwsCmplt2n:
                case OobeProgressStates.CancelButManInstSuccess:
                case OobeProgressStates.Congrats:
                case OobeProgressStates.WowPrint:
                case OobeProgressStates.Home:
                case OobeProgressStates.OwsUserCmplt :
                    result = "success";
                    break;
                default:
                    result = "error_" + _currentState;
                    break;
            }
            var connectType = ConnectType.unknown;
            // Temporary USB counts as a network connection. Connection types that are not listed
            // stay unknown.
            switch (ConnectionTypeSelected)
            {
                case ConnectionType.Wifi:
                case ConnectionType.Ethernet:
                case ConnectionType.TempUsb:
                    connectType = ConnectType.network;
                    break;
                case ConnectionType.Usb:
                    connectType = ConnectType.usb;
                    break;
            }
            var connectMethod = ConnectMethod.unknown;
            // Both already-connected Wi-Fi and already-connected Ethernet map to
            // already_on_network. Several USB variants collapse into plain usb.
            switch (PrinterConnection)
            {
                case PrinterConnectionType.BeaconingAwc:
                    connectMethod = ConnectMethod.beaconing_awc;
                    break;
                case PrinterConnectionType.BeaconingAwcError:
                    connectMethod = ConnectMethod.beaconing_awc_error;
                    break;
                case PrinterConnectionType.FrontPanelWirelessSetupWizard:
                    connectMethod = ConnectMethod.frontpanel_setup_of_wireless;
                    break;
                case PrinterConnectionType.AlreadyConnectedWifi:
                    connectMethod = ConnectMethod.already_on_network;
                    break;
                case PrinterConnectionType.Ethernet:
                    connectMethod = ConnectMethod.ethernet;
                    break;
                case PrinterConnectionType.AlreadyConnectedEthernet:
                    connectMethod = ConnectMethod.already_on_network;
                    break;
                case PrinterConnectionType.Usb:
                case PrinterConnectionType.AlreadyConnectedUsb:
                case PrinterConnectionType.NotWinUsb:
                    connectMethod = ConnectMethod.usb;
                    break;
                case PrinterConnectionType.NoFrontPanelUsb:
                    connectMethod = ConnectMethod.no_frontPanel_usb;
                    break;
                case PrinterConnectionType.UsbSetupOfWireless:
                    connectMethod = ConnectMethod.usb_setup_of_wireless;
                    break;
                case PrinterConnectionType.UsbToWifiError:
                    connectMethod = ConnectMethod.usb_to_wifi_error;
                    break;
                case PrinterConnectionType.UsbSetupOfWirelessError:
                    connectMethod = ConnectMethod.usb_setup_of_wireless_error;
                    break;
                case PrinterConnectionType.UsbToWifi:
                    connectMethod = ConnectMethod.usb_to_wifi;
                    break;
                default:
                    connectMethod = ConnectMethod.unknown;
                    break;
            }
            // An unknown method, outside the no-device cancel state, is inferred from
            // LaunchContext. Beacon clicks become beaconing errors. Device-picker or newly
            // installed launches use the picked device's connectivity. USB-to-Wi-Fi style launches
            // become usb_to_wifi. Any other context stays unknown.
            if (connectMethod == ConnectMethod.unknown && CurrentState != OobeProgressStates.CancelNoDevice)
            {
                Logger?.LogError(()=> $"Pepto connectMethod is {PrinterConnection} - launchFrom is {LaunchContext}");

                if (LaunchContext == OobeLaunchFrom.DPBeaconingClickedEntry.ToString())
                {
                    connectMethod = ConnectMethod.beaconing_awc_error;
                    connectType = ConnectType.network;
                }else if(LaunchContext == OobeLaunchFrom.DPDeviceClickedEntry.ToString() ||LaunchContext == OobeLaunchFrom.NewlyInstalled.ToString())
                {
                    // The picked device's network connectivity decides between the network and USB
                    // values. Without a picked device, the network case is assumed.
                    if (IsDevicePicked && CurrentDevice != null)
                    {
                        if (CurrentDevice.IsNetworkConnected)
                        {
                            connectMethod = ConnectMethod.already_on_network;
                            connectType = ConnectType.network;
                        }
                        else   
                        {
                            connectMethod = ConnectMethod.usb;
                            connectType = ConnectType.usb;
                        }
                    }
                    else
                    {
                        // bug-67213-p1-issue-9-frozenscreen-in-setup-state-by-power-cycling-the-printer
                        connectMethod = ConnectMethod.already_on_network;
                        connectType = ConnectType.network;
                    }
                }
                else if (LaunchContext == OobeLaunchFrom.USBToWifiBanner.ToString()
                         || LaunchContext == OobeLaunchFrom.UsbToWifi.ToString()
                         || LaunchContext == OobeLaunchFrom.PrinterSettings.ToString())
                {
                    connectMethod = ConnectMethod.usb_to_wifi;
                    connectType = ConnectType.network;

                }
            }
            
            string modelName = null;
            string uuid = null;
            string productNumber = null;
            // The model name falls back from the current device to the network printer display
            // name and then to the discovered device. UUID and product number come only from
            // CurrentDevice.
            if (CurrentDevice != null)
            {
                modelName = CurrentDevice.ModelName;
                uuid = CurrentDevice.Uuid;
                productNumber = CurrentDevice.ProductNumber;
            }
            else if (!String.IsNullOrEmpty(NetworkPrinterDisplayName))
            {
                modelName = NetworkPrinterDisplayName;
            }
            else if (DiscoveredPrinterInfo != null)
            {
                modelName = DiscoveredPrinterInfo.ModelName;
            }
            // A result starting with "error_Cancel" that has neither a model name nor a known
            // connection method is reported with a single fixed cancelled-no-device value.
            if (string.IsNullOrEmpty(modelName) && connectMethod == ConnectMethod.unknown && result.StartsWith("error_Cancel", StringComparison.Ordinal))
            {
                result = "error_CancelledNoDevice";
            }
            // Every field gets a non-empty value, with "unknown" used for anything missing.
            var deviceSetupInfo = new Dictionary<string, string>();
            deviceSetupInfo["connect_type"] = connectType.ToString();
            deviceSetupInfo["connect_method"] = connectMethod.ToString();
            deviceSetupInfo["dev_modelname"] = !string.IsNullOrEmpty(modelName) ? modelName : "unknown";
            deviceSetupInfo["result"] = !string.IsNullOrEmpty(result) ? result : "unknown";
            deviceSetupInfo["printer_uuid"] = !String.IsNullOrEmpty(uuid) ? uuid : "unknown";
            deviceSetupInfo["dev_productnumber"] = !String.IsNullOrEmpty(productNumber)? productNumber:"unknown";
            deviceSetupInfo["printerState"] = !string.IsNullOrEmpty(CumulativeConnection) ? CumulativeConnection : "unknown";

            const int cumulativeStateLimit = 512;
            // Keeps only the last 512 characters of the cumulative state builder. For example, a
            // 700-character value becomes the substring that starts at index 188 and is 512
            // characters long.
            var cumulativeState = CumulativeStateString.Length <= cumulativeStateLimit ? CumulativeStateString.ToString() :
                CumulativeStateString.ToString(CumulativeStateString.Length - cumulativeStateLimit,
                    cumulativeStateLimit);

            string onBoardingType = null;
            string sortId = null;
            if (args != null)
            {
                onBoardingType = args.onBoardingType.ToString();
                sortId = args.lockedTile?.AppItem?.SortId;
            }

            // With no tracker instance, nothing is reported and only the final log line is
            // written.
            if (TrackerSingleton.Instance != null)
            {
                //this method get called from both startup oobe and oobe triggered from other places,so ensure lauchFrom from extension triggered is
                //passed up, else it will default to Startup
                TrackerSingleton.Instance.LocalContext["launch_from"] = LaunchContext;
                TrackerSingleton.Instance.LocalContext["cumulative_state"] = cumulativeState;
                TrackerSingleton.Instance.LocalContext["onboarding_type"] = !string.IsNullOrEmpty(onBoardingType) ? onBoardingType : "unknown";
                TrackerSingleton.Instance.LocalContext["sort_id"] = !string.IsNullOrEmpty(sortId) ? sortId : String.Empty;

                TrackerSingleton.Instance.LocalContext["dev_productnumber"] = !String.IsNullOrEmpty(productNumber) ? productNumber : "unknown";

                // Sends the summary with the shared context, flushes with the argument 10000, then
                // clears the context so these keys do not carry over into later reports.
                await TrackerSingleton.Instance.PdsmqApi.ReportGeneratedAsync(
                    "cscr",
                    "gotham",
                    "devicesetup_summary",
                    "1.0",
                    deviceSetupInfo,
                    TrackerSingleton.Instance.LocalContext,
                    null);
                await TrackerSingleton.Instance.PdsmqApi.FlushAsync(10000);
                TrackerSingleton.Instance.LocalContext.Clear();
            }

            // The log repeats the reported fields so the sent values can be matched against the
            // telemetry record.
            Logger?.LogInfo(LogLevel.Info, () => $"Track ReportGeneratedAsync Result:{deviceSetupInfo["result"]}, connect_type:{connectType}, connect_method:{connectMethod}, devModel:{deviceSetupInfo["dev_modelname"]}, printerState:{CumulativeConnection} localContext:{cumulativeState}", true);
        }
    }
}
