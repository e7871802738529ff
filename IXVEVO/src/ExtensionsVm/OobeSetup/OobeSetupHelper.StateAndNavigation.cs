/*
 * Holds the setup flow's shared state as settable properties and moves the user between setup
 * pages through the shell title bar. GoToPage is the entry point for forward navigation: leaving
 * for the file picker or device picker first runs DoGoHomeActivities, and any other page clears
 * _doneGoHomeActivities so the next trip home repeats that cleanup. DoGoHomeActivities and
 * AddCumulativeError both append comma-terminated state names to CumulativeStateString for
 * tracking. Once the device picker branch sets ExitOobeSetup, later GoToPage and GoBack calls only
 * log and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.DataCollection;
using IXVEVO.OwsCommunication;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeSetupHelper : IOobeSetupHelper
    {
        /// <summary>
        /// Reports false when no diagnostics object is present, so callers need no null check.
        /// </summary>
        public bool IsPsdrInstalling => _diagnostics != null ? _diagnostics.IsPsdrInstalling : false;
        public HPPsdrResult DriverResult { get; set; }
        public bool IsDeviceSaved { get; set; }
        public bool IsOwsDone { get; set; }
        public int NoOnlineMsgDisplayedCount { get; set; }
        public PrinterConnectionType PrinterConnection { get; set; }
        public bool UserSelectedWifi { get; set; }
        public bool OwsCompleted { get; set; }
        public bool OwsSkipped { get; set; }
        public int NumberOfOobeFlowEntries { get; set; }
        public bool IsDevicePicked { get; set; }
        public bool IsUSBDevicePicked { get; set; }
        public bool SkipInvitePrint { get; set; } 
        public bool IsUserOnboardingComplete { get; set; }
        public IExtensionCommand ShareTargetCmd { get; set; }
        public IExtensionCommand PrintCmd { get; set; }
        public IExtensionCommand PrintPhotoDocCmd { get; set; } 
        public PasswordStatusEnum PrinterEWSPassword { get; set; }
        public List<string> SupportedCountries { get; set; }
        public List<string> SupportedLanguages { get; set; }
        public IHPFileSystem HpFileSystem { get; set; }
        public string FirstPrintUrl { get; set; }
        public bool IsCdmPrinter { get; set; }
        public bool IsCdmOnlyPrinter { get; set; }
        public bool ShouldSetDirectPrintEnabled { get; private set; }
        public OwsSetupOnboardingType userOnboardingType { get; set; }
        public string AlpacaGuid { get; set; }
        public bool IsCdmCloudServicePrinter { get; set; }
        public BizModelEnum PrinterBizModel { get; set; }
        public int PrinterBizModelOffer { get; set; }
        public bool IsUsbToEthernet { get; set; }
        public bool IsUsbToWifi { get; set; }
        public Dictionary<string, bool> PostOwsActivities { get; set; }
        public bool NeedToSwitchBackToUSB { get; set; }
        public List<SmartAppDeviceDataContract> ResetBeaconPrinters { get; set; }
        public Dictionary<SmartAppDeviceDataContract, string> ResetBeaconHelpStrings { get; set; }
        public KeyValuePair<SmartAppDeviceDataContract, string> SelectedResetBeaconHelpString { get; set; }
        public bool Display5GHzError { get; set; }
        public string AppSessionIdFromOD { get; set; }
        public bool UserCancelledNtvService { get; set; } = false;
        public Dictionary<string, object> SaveResult { get; set; }
        public string CumulativeConnection { get; set; }

        /// <summary>
        /// Turns a Wi-Fi configuration failure into a progress state name and appends it to
        /// CumulativeStateString. The type argument selects the variant: only the exact,
        /// case-sensitive string "SecBle" picks the Sb-prefixed state. For example, type "SecBle"
        /// with NetworkConnection appends "SbNetConn,", while any other type appends "NetConn,".
        /// </summary>
        public void AddCumulativeError(string type, WifiConfigResult result)
        {
            // Start is a sentinel meaning that no state was mapped. It is never a real error value
            // here.
            OobeProgressStates error = OobeProgressStates.Start;
            switch (result)
            {
                case WifiConfigResult.DisabledLegacyProps:
                    error = type == "SecBle" ? OobeProgressStates.SbDLProps : OobeProgressStates.DLProps;
                    break;
                case WifiConfigResult.DisabledLegacyServices:
                    error = type == "SecBle" ? OobeProgressStates.SbDLServices : OobeProgressStates.DLService;
                    break;
                case WifiConfigResult.MultipleNetworksMatching:
                    error = type == "SecBle" ? OobeProgressStates.SbMultipleNetsMatched : OobeProgressStates.MultipleNets;
                    break;
                case WifiConfigResult.NetworkConfiguration:
                    error = type == "SecBle" ? OobeProgressStates.SbNetConfig : OobeProgressStates.NetConfig;
                    break;
                case WifiConfigResult.NetworkConnection:
                    error = type == "SecBle" ? OobeProgressStates.SbNetConn : OobeProgressStates.NetConn;
                    break;
                case WifiConfigResult.NetworkScanTimedOut:
                    error = type == "SecBle" ? OobeProgressStates.SbNetScan : OobeProgressStates.NetScan;
                    break;
                case WifiConfigResult.NoMatchingNetworks:
                    error = type == "SecBle" ? OobeProgressStates.SbNoMatchNets : OobeProgressStates.NoMatchNets;
                    break;
                case WifiConfigResult.NoSavedNetworkInfo:
                    error = type == "SecBle" ? OobeProgressStates.SbSaveNetConfigNotFound : OobeProgressStates.SaveNetConfigNotFound;
                    break;
                case WifiConfigResult.ProfileMissingKeywords:
                    error = type == "SecBle" ? OobeProgressStates.SbProfileMissingKeywords : OobeProgressStates.ProfileMissingKeywords;
                    break;
                case WifiConfigResult.ProfileParamsNotAvailable:
                    error = type == "SecBle" ? OobeProgressStates.SbProfileParamsMissing : OobeProgressStates.ProfileParamsMissing;
                    break;
                case WifiConfigResult.WorkflowNeedsReset:
                    error = type == "SecBle" ? OobeProgressStates.SbWorkflowNeedsReset : OobeProgressStates.WorkflowNeedsReset;
                    break;
                // Unmapped results leave error at Start, so they are only logged and nothing is
                // appended.
                default:
                    Logger?.LogError(() => $"No Cumulative StateString for {result}");
                    break;
            }
            if (error != OobeProgressStates.Start)
            {
                CumulativeStateString.Append($"{error.ToString()},");
            }
        }

        /// <summary>
        /// This method is async void, so callers cannot await it and the caller continues before
        /// navigation finishes.
        /// </summary>
        public async void GoToPage(PageId page, OobeExtCommandEventArgs args)
        {
            Logger?.LogInfo(LogLevel.Information, () => $"OOBE GoToPage {page} ");
            // After setup has exited, every request is ignored so navigation cannot re-enter the
            // setup pages.
            if (!ExitOobeSetup)
            { 

                if (page == PageId.FilePicker)
                {
                    // Awaiting the ContinueWith task waits for the home activities to complete in
                    // any state, and the flag is set even if they threw. Such an exception is not
                    // rethrown here because the awaited task is the continuation's task.
                    await DoGoHomeActivities(args).ContinueWith(x => { _doneGoHomeActivities = true; });
                    ShellTitleBar.NavigateTo(page, args);
                }
                else if (page == PageId.DevicePicker)
                {
                    await DoGoHomeActivities(args).ContinueWith(x => { _doneGoHomeActivities = true; });

                    // Set before ClearOobeHelper and navigation so that any GoToPage or GoBack
                    // triggered from here on is ignored.
                    ExitOobeSetup = true;
                    ShellTitleBar.ClearBackStackToHome();
                    ShellTitleBar.HideNavigation(false);
                    ShellTitleBar.HideSwBackButton(false);
                    ClearOobeHelper();
                    ShellTitleBar.NavigateTo(PageId.DevicePicker, args);

                    ShellTitleBar.SetTitleBarElements(null, PageId.DevicePicker.ToString(), false, false, null);
                }
                else
                {
                    if (page == PageId.OobeCheckOd)
                    {
                        //capture start timestamp for OOBECheckOD
                        checkOdCount += 1;
                        SaveTimeStamps.Add(new KeyValuePair<string, string>($"Start_OobeCheckOd{checkOdCount}", DateTime.Now.ToString("O") ?? ""));
                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartOobeCheckOd");
                    }

                    else if (page == PageId.OobeStartOws)
                    {
                        SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OobeStartOws", DateTime.Now.ToString("O") ?? ""));
                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartOobeStartOws");
                    }
                    // Any page other than the two home destinations re-arms DoGoHomeActivities, so
                    // the next exit to home runs its full cleanup again.
                    _doneGoHomeActivities = false;
                    
                    if (page == PageId.OobeInvite)
                    {
                        // Both the invite page and the choose-source page receive the current
                        // device. InviteLaunchFromOobe tells the target whether it was opened as
                        // the setup invite step.
                        args.UseThisDevice = CurrentDevice;
                        args.InviteLaunchFromOobe = true;
                        ShellTitleBar.NavigateTo(page, args);
                    }
                    else if (page == PageId.PrintChooseSource)
                    {
                        args.UseThisDevice = CurrentDevice;
                        args.InviteLaunchFromOobe = false;
                        ShellTitleBar.NavigateTo(page, args);
                    }
                    else
                    {
                        ShellTitleBar.NavigateTo(page, args);
                    }
                }
                // Recorded after navigation for both the picker and the ordinary branches.
                _currentFrameTypeName = page.ToString();
            }
            else
            {
                Logger?.LogInfo(LogLevel.Information, () => $"OOBE GoToPage {page} not executed since oobe exitted ");
            }
        }

        /// <summary>
        /// Performs the one-time cleanup before leaving setup for a home page. The
        /// _doneGoHomeActivities flag guards against repeated runs until GoToPage clears it.
        /// </summary>
        private async Task DoGoHomeActivities(OobeExtCommandEventArgs args)
        {
            Logger?.LogEnter();

            if (_doneGoHomeActivities)
            {
                Logger?.LogExit(" in_doneGoHomeActivities ");
                return;
            }

            if (ShouldSetDirectPrintEnabled)
            {
                try
                {
                    // Only OperationCanceledException is caught here. WifiDirectDisabled is
                    // cleared only when the service reports success.
                    if (await DeviceManager.DeviceOperationService.SetDirectPrintEnableDisable(CurrentDevice, EnableDisableEnum.ON))
                    {
                        WifiDirectDisabled = false;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    Logger?.LogException(string.Empty, ex);
                }
            }
            Logger?.LogInfo(LogLevel.Verbose, () => $"NeedToSwitchBackToUSB:{NeedToSwitchBackToUSB} CurrentDevice: installed:{CurrentDevice?.IsAssociated} " +
                $"netw:{CurrentDevice?.IsNetworkConnected} " +
                $"UsbSaveDevice: installed:{UsbSaveDevice?.IsAssociated} netw:{UsbSaveDevice?.IsNetworkConnected} " +
                $"PreviousDevice: installed:{PreviousDevice?.IsAssociated} netw:{PreviousDevice?.IsNetworkConnected}");

            // Restores the USB entry that was saved before a USB-to-network move. The network
            // device, which is CurrentDevice, must be in the app's device list; otherwise nothing
            // changes and the flags stay set.
            if (NeedToSwitchBackToUSB && UsbSaveDevice != null)
            {
                if (DeviceManager.AppUserDevices.Contains(CurrentDevice))
                {
                    if (CurrentDevice.IsAssociated)
                    {
                        // An associated network device is processed before it is removed from both
                        // device lists.
                        await ProcessNewlyInstalledNetworkDevice(CurrentDevice);
                    }
                    else
                    {
                        Logger?.LogInfo(LogLevel.Verbose, "CurrentDevice is not installed");
                    }

                    DeviceManager.AppUserDevices.Remove(CurrentDevice);
                    DeviceManager.AllUserDevices.Remove(CurrentDevice);

                    // Searches for an existing USB entry with the same Uuid that is not network
                    // connected. If none is found, the saved UsbSaveDevice is re-added, so the
                    // list gains one entry only when the USB entry is missing.
                    var currentUsbDevice = DeviceManager.AppUserDevices.FirstOrDefault(dev => dev.Uuid.Equals(UsbSaveDevice.Uuid) && !dev.IsNetworkConnected);

                    if (currentUsbDevice == null)
                    {
                        DeviceManager.AppUserDevices.Add(UsbSaveDevice);
                        DeviceManager.SelectedItem = UsbSaveDevice;
                    }
                    else
                    {
                        DeviceManager.SelectedItem = currentUsbDevice;
                    }

                    // The list is persisted before the switch-back flags are cleared and Netw2Usb
                    // is recorded.
                    await DeviceManager.SaveApplicationDevicesAsync();
                    NeedToSwitchBackToUSB = false;
                    UsbSaveDevice = null;
                    //Tracking
                    CumulativeStateString.Append($"{OobeProgressStates.Netw2Usb.ToString()},");
                }
                else
                {
                    Logger?.LogInfo(LogLevel.Verbose, "CurrentDevice is not in Recents");
                }
            }
            else
            {
                Logger?.LogInfo(LogLevel.Verbose, "no need to switch back to usb");
            }

            if (LaunchContext == OobeLaunchFrom.SptReconnect.ToString())
            {
                await RemovePrinterFromCarousel();
            }

            // Claimed printers are fetched only for a signed-in user with an access code, and only
            // when the GetApV2Links call returns null.
            if (LogonServiceActive.Instance != null && LogonServiceActive.Instance.AccessCode != null && 
                await DeviceManager.ConnectedService.GetApV2Links(LogonServiceActive.Instance) == null)
            {
                await DeviceManager.ConnectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);
            }

            // A temporary tracker pause is resumed after a fixed 2000 ms delay, and the flag is
            // then cleared so the resume happens once.
            if (TrackerSingleton.Instance != null && TrackerSingleton.Instance.IsTempPauseSet)
            {
                await Task.Delay(2000);
                await TrackerSingleton.Instance.PdsmqApi.ResumeAsync();
                TrackerSingleton.Instance.IsTempPauseSet = false;
                Logger?.LogInfo(LogLevel.Verbose, "pepto Temp-pause resumed back in (HOME)");
            }

            await TrackOobeDeviceSetupResult(args);
            CreatePrintBasicTaskTemeletry();

            // When the instance exists and the user has not opted in, tracking is overridden off
            // after the setup result has been tracked.
            var optin = TrackerSingleton.GetUserOptIn();
            if (TrackerSingleton.Instance != null && optin == false)
                TrackerSingleton.RegisterOverride(false);

            Logger?.LogInfo(LogLevel.Information, () => $"OOBE DoGoHomeActivities {ShellTitleBar.CurrentNavPageId}  Current Cumulative State Info:[{CumulativeStateString.ToString()}]");
            Logger?.LogExit();
        }

        /// <summary>
        /// Goes back only while a back entry exists and setup has not exited. The else branch logs
        /// the same message in both cases.
        /// </summary>
        public void GoBack(OobeExtCommandEventArgs args)
        {
            if (ShellTitleBar.CanGoBack && !ExitOobeSetup)
            {
                // Both flow values are captured before GoBack because navigating back can change
                // them, and they are restored afterward.
                var curDataFlow = TrackerSingleton.Instance?.AppFlow;
                var curCollectorFlow = DataCollector.Instance.CurrentFlow;
                ShellTitleBar.GoBack();
                _currentFrameTypeName = ShellTitleBar?.CurrentNavPageId.ToString();
                Logger?.LogInfo(LogLevel.Information, () => "OOBE GoBack to " + _currentFrameTypeName);
                // Landing back on OobeCheckOd means the OWS start page was left, so an
                // End_OobeStartOws timestamp is recorded to pair with Start_OobeStartOws.
                if (_currentFrameTypeName == PageId.OobeCheckOd.ToString())
                {
                    SaveTimeStamps.Add(new KeyValuePair<string, string>("End_OobeStartOws", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndOobeStartOws");
                }
                //Sustain flows when GoBack after long reset wizard
                if (TrackerSingleton.Instance != null && !string.IsNullOrWhiteSpace(curDataFlow))
                {
                    TrackerSingleton.Instance.AppFlow = curDataFlow;
                }
                DataCollector.Instance.CurrentFlow = curCollectorFlow;

            }
            else
            {
                Logger?.LogInfo(LogLevel.Information, () => $"OOBE GoBack not executed since oobe exited ");
            }
        }
    }
}
