/*
 * Backs the manual-install page of the setup flow, which shows help text naming the printer and,
 * when a driver install is still running, waits for it before moving on. FirstTimeInit must run
 * first, because it stores the setup helper and resource instance that every property getter and
 * Initialize read without null checks. Initialize runs two UI-thread tasks and awaits both. One
 * builds the printer name and fills ManualCheck3; the other picks the header and polls
 * IsPsdrInstalling for up to about 120 seconds. It then either stays on this page for an
 * unassociated device or calls NextButtonHandler, which routes through the shared helper's
 * CurrentState, CurrentDevice and ExitOobeSetup.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Text;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Http;
using System.Linq;
using Microsoft.IdentityModel.Tokens;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels;
using HPResourceInstance.Abstractions;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.AppTracking.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeManualInstallViewModel : CancelPageViewModel
    {

        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Set in FirstTimeInit and used for every localized string on this page.
        /// </summary>
        private IResourceInstance _resourceInstance = null;
        /// <summary>
        /// Null until FirstTimeInit, so PrinterDisplayName and PrinterIpAddress throw
        /// NullReferenceException if read before it.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;
        private OobeExtCommandEventArgs _oobeArgs;
        private ILogHelper _logger = null;
        private string _printerDisplayName;
        private string _printerIpAddress;
        private string _manualCheck3;
        private string _manualInstallHeader;
        private bool _wasOpenSettingsLaunched;
        /// <summary>
        /// Set true by Initialize only when a driver install is running and the state is not
        /// Cancel. It is cleared again once Initialize decides to stay on this page.
        /// </summary>
        private bool _waitingForPsdr;
        private bool _showCompleteCheckmark;
        private string _installedAutoPrinterDriverMessage;

        // v. 2.5.0 - Harmony - PSDR logging and behavior changes - Team Bolt 5 - Sep 11 through 18
        public OobeManualInstallViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeManualInstall)
        {
                // Logger is checked before deviceManager, so when both are null the exception
                // names logger.
                if (logger == null)
                {
                throw new ArgumentNullException(nameof(logger));
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            this._deviceManager = deviceManager;
            this._logger = logger;
        }

        public string PrinterDisplayName
        {
            // Recomputed on every read, in priority order: DiscoveredPrinterInfo, then
            // CurrentDevice, then NetworkPrinterDisplayName. A value assigned through the setter
            // is therefore replaced on the next read.
            get
            {
                // v. 2.5.0 - Harmony - New AddPrinter compatibile Jarvis 
                // fixPrinterName - We are unable to see the printer name from actual printer comming as empty
                // And assigning the empty printer name from actual printer name to printer name text block
                if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerDisplayName = _oobeSetupHelper.DiscoveredPrinterInfo.DisplayName;
                }
                else if (_oobeSetupHelper.CurrentDevice != null)
                {
                    _printerDisplayName = _oobeSetupHelper.CurrentDevice.DisplayName;
                }
                else
                {
                    _printerDisplayName = _oobeSetupHelper.NetworkPrinterDisplayName;
                }
                return _printerDisplayName;
            }
            set
            {
                SetProperty(ref _printerDisplayName, value);
            }
        }

 
        public string ManualCheck3
        {
            get { return _manualCheck3; }
            set { SetProperty(ref _manualCheck3, value); }
        }

        public string ManualInstallHeader
        {
            get { return _manualInstallHeader; }
            set { SetProperty(ref _manualInstallHeader, value); }
        }

        public bool WasOpenSettingsLaunched
        {
            get { return _wasOpenSettingsLaunched; }
            set { SetProperty(ref _wasOpenSettingsLaunched, value); }
        }
        public bool WaitingForPsdr
        {
            get { return _waitingForPsdr; }
            set { SetProperty(ref _waitingForPsdr, value); }
        }

        public bool ShowCompleteCheckmark
        {
            get { return _showCompleteCheckmark; }
            set { SetProperty(ref _showCompleteCheckmark, value); }
        }

        public string PrinterIpAddress
        {
            get
            {
                // Priority is the reverse of PrinterDisplayName: CurrentDevice first, then
                // DiscoveredPrinterInfo. When neither exists, the last stored value is returned
                // unchanged.
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    _printerIpAddress = _oobeSetupHelper.CurrentDevice.IpAddress;
                }
                else if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerIpAddress = _oobeSetupHelper.DiscoveredPrinterInfo.IpAddress;
                }
                return _printerIpAddress;
            }
            set
            {
                SetProperty(ref _printerIpAddress, value);
            }
        }

        public string InstalledAutoPrinterDriverMessage
        {
            get => _installedAutoPrinterDriverMessage;
            set => SetProperty(ref _installedAutoPrinterDriverMessage, value);
        }

        string _tempgetme()
        {
            return "ManualCheck3 = " + ManualCheck3;
        }

        /// <summary>
        /// Must be called before Initialize and before any getter. It throws if the args or the
        /// helper they carry is null; the second exception reports the name _oobeSetupHelper.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            this._oobeArgs = oobeArgs;

            this._oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (this._oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            // The base class receives the same args and helper, so pages reached later through
            // HelperObject share this state.
            this.ExtensionEventArgs = this._oobeArgs;
            this.HelperObject = this._oobeSetupHelper;

            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance((ResourceModuleId)11);
            // Copies the session permission from the args onto the shared helper, where later code
            // reads it.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;

            // Optional - Harmony - Banner for PSDR 
            WaitingForPsdr = false;
            ShowCompleteCheckmark = false;

            // Both texts start empty so the page shows nothing stale until Initialize fills them.
            ManualInstallHeader = string.Empty;
            ManualCheck3 = string.Empty;
        }

        public async Task Initialize()
        {
            _logger?.LogEnter();
            // Cleared on every entry, so the success-dialog branch at the end runs only if another
            // caller sets it true while the awaits are pending.
            this.ShowCompleteCheckmark = false;
            List<Task> tasks = new List<Task>();
            Task initialTask = null;

            initialTask = AsyncUiContext.Default.ExecuteOnUiThread(async () =>
            {
                ShowCancelConfirmation = false;
                WasOpenSettingsLaunched = false;
                _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
                // The waiting branch of the second task makes the same call with the seventh
                // argument false, and the failure path restores it to true.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
                _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

                // RFC1563 - if mDNS name is found, 
                //           use it on this page instead of Network Name/IP
                string printerHostModelName = string.Empty;
                // Contains a {0} placeholder that is replaced with the printer host name further
                // down.
                string helpLine3 = _resourceInstance.GetString("InstallHelp_3");

                try
                {
                    // Only runs when no display name is available. It asks the device for product
                    // characteristics and names it by model for toner devices and by series
                    // otherwise.
                    if (string.IsNullOrEmpty(PrinterDisplayName))
                    {
                        if (_oobeSetupHelper.CurrentDevice != null)
                        {
                        // Cleared first, so any non-empty series name returned below is always
                        // copied onto the device.
                        _oobeSetupHelper.CurrentDevice.ModelSeriesName = null;
                        var systemModelInfo = await _oobeSetupHelper.CurrentDevice.GetProductCharacteristics(_oobeSetupHelper.CurrentDevice.ModelName, false, false, true);

                        var modelOrSeriesName = string.Empty;

                        if (_oobeSetupHelper.CurrentDevice.IsTonerDevice)
                        { 
                            if (!string.IsNullOrEmpty(systemModelInfo.ModelName) && systemModelInfo.ModelName != _oobeSetupHelper.CurrentDevice.ModelName)
                            {
                                _oobeSetupHelper.CurrentDevice.ModelName = systemModelInfo.ModelName;
                            }
                            modelOrSeriesName = _oobeSetupHelper.CurrentDevice.ModelName;
                        }
                        else 
                        {
                            if (!string.IsNullOrEmpty(systemModelInfo.ModelSeriesName) && systemModelInfo.ModelSeriesName != _oobeSetupHelper.CurrentDevice.ModelSeriesName)
                            {
                                _oobeSetupHelper.CurrentDevice.ModelSeriesName = systemModelInfo.ModelSeriesName;
                            }
                            modelOrSeriesName = _oobeSetupHelper.CurrentDevice.ModelSeriesName;
                        }

                        if (!string.IsNullOrEmpty(modelOrSeriesName))
                        {
                                if (_oobeSetupHelper.CurrentDevice.IsNetworkConnected)
                                {
                                    var journeyOneEditION = await _oobeSetupHelper.CreateDisplayNameWithHostname(_oobeSetupHelper.CurrentDevice, modelOrSeriesName);
                                    // The hostname-decorated name is used only if it contains "(".
                                    // For example, with series "X Series" the result is either the
                                    // decorated form or plain "X Series".
                                    if (journeyOneEditION.Contains("("))
                                    {
                                        _oobeSetupHelper.CurrentDevice.DisplayName = journeyOneEditION;
                                        this.PrinterDisplayName = journeyOneEditION;
                                        printerHostModelName = journeyOneEditION;
                                    }
                                    else
                                    {
                                        _oobeSetupHelper.CurrentDevice.DisplayName = modelOrSeriesName;
                                        this.PrinterDisplayName = modelOrSeriesName;
                                        printerHostModelName = modelOrSeriesName;
                                    }

                                }
                        else
                        {
                            _oobeSetupHelper.CurrentDevice.DisplayName = modelOrSeriesName;
                            this.PrinterDisplayName = modelOrSeriesName;
                            printerHostModelName = modelOrSeriesName;
                        }
                        }
                        // If the looked-up name is empty, modelOrSeriesName stays empty and the
                        // device's display name is left untouched.
                        systemModelInfo = null;
                        }
                    }
                    else
                    {
                    //Issue- TESPSR-7217 // HPSDM-273 - PrinterDisplayName  not getting updated with ModelSeriesName, -- Harmony -	Sep 11 through 18
                    var journeyOneEdition = await _oobeSetupHelper.CreateDisplayNameWithHostname(_oobeSetupHelper.CurrentDevice, this.PrinterDisplayName);
                    // CurrentDevice is not checked on this branch, and any failure goes to the
                    // catch below.
                    printerHostModelName = journeyOneEdition;
                    }

                }
                catch (Exception ex)
                {
                    // Logged and swallowed, so ManualCheck3 is still filled even when the name
                    // lookup fails.
                    _logger?.LogException("## Exception in OobeManualInstallViewModel()", ex);
                }

                // Jarvis Recommendation - Fall back to LEDM GetAppsInfo call
                printerHostModelName = string.Empty;
                // CurrentDevice may be null here, as the block above allows for, and then no host
                // name is read from it.
                var printerHostName = _oobeSetupHelper.CurrentDevice?.Discovery.Network.DnsServiceName;
                if (!string.IsNullOrEmpty(printerHostName))
                {
                    printerHostModelName = printerHostName;
                    _logger?.LogInfo($"OobeManualInstallViewModel() got Mac bonjour name: {printerHostModelName}");
                }
                else
                {
                    _logger?.LogInfo("OobeManualInstallViewModel() get name via LEDM");
                    try
                    {
                        // The callback writes the captured local. The help text picks up the
                        // bonjour name only if the callback has run by the time this await
                        // returns.
                        await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetNetAppsInfo(_oobeSetupHelper.CurrentDevice,
                        obj =>
                        {
                            if (obj != null)
                            {
                                printerHostModelName = obj.BonjourName;
                                _logger?.LogInfo(() => $"OobeManualInstallViewModel() got LEDM name: {printerHostModelName}");
                            }
                            else
                            {
                                _logger?.LogInfo("OobeManualInstallViewModel() LEDM returned null obj, NO printer name");
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogException("## Exception in OobeManualInstallViewModel()", ex);
                    }
                }

                // v. 2.5.0 - Harmony - Product Blocker Fix - Team Bolt 4 - minor changes 
                ManualCheck3 = string.Empty;
                // Example: helpLine3 "Look for {0}" and name "PRN-1" give "Look for PRN-1". If
                // either is empty, the generic ManualCheck3 string is shown instead.
                if (!string.IsNullOrEmpty(helpLine3) && !string.IsNullOrEmpty(printerHostModelName))
                {
                    ManualCheck3 = helpLine3.Replace("{0}", printerHostModelName);

                }
                else
                {
                    ManualCheck3 = _resourceInstance.GetString("ManualCheck3");
                }

                _logger?.LogInfo(() => $"ManualCheck3 = {ManualCheck3}");
                await Task.Delay(100);
            });

            tasks.Add(initialTask);

            Task mftask = AsyncUiContext.Default.ExecuteOnUiThread(async () =>
            { 
                var psdrFinished = false;
                // A Cancel state selects the alternate header. The same state also decides below
                // whether a running driver install is waited on.
                if (_oobeSetupHelper.CurrentState != OobeProgressStates.Cancel)
                {
                    ManualInstallHeader = _resourceInstance.GetString("InstallHelpHeader/Text");
                }
                else
                {
                    ManualInstallHeader = _resourceInstance.GetString("Install2PrintHeader/Text");
                }

                // While installing and not cancelled, the page enters the waiting state. When
                // cancelled with one of the four listed successful results, the polling loop is
                // skipped.
                if (_oobeSetupHelper.IsPsdrInstalling)
                {
                    if (_oobeSetupHelper.CurrentState != OobeProgressStates.Cancel)
                    {
                        WaitingForPsdr = true;
                        _oobeSetupHelper.CurrentState = OobeProgressStates.WaitingForPsdr;
                        _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false, false, false);
                    }
                    else if (_oobeSetupHelper.DriverResult == HPPsdrResult.DriverInstallSuccessFromHPFtp ||
                             _oobeSetupHelper.DriverResult == HPPsdrResult.DriverUpgradeInProgressFromWU ||
                             _oobeSetupHelper.DriverResult == HPPsdrResult.DriverUpgraded ||
                             _oobeSetupHelper.DriverResult == HPPsdrResult.Success)
                    {
                        psdrFinished = true;
                    }
                }

                if (!psdrFinished)
                {
                    // With the pre-decrement, the loop runs at most 120 one-second delays, for
                    // counter values 119 down to 0, and leaves the counter at -1 on timeout. If
                    // IsPsdrInstalling is already false, short-circuiting leaves the counter at
                    // 120.
                    int secondsCounter = 120;

                    while (_oobeSetupHelper.IsPsdrInstalling && --secondsCounter >= 0)
                    {
                        await Task.Delay(1000);
                        // An exit request stops the wait early, and Initialize then returns right
                        // after both tasks finish.
                        if (_oobeSetupHelper.ExitOobeSetup)
                        {
                            break;
                        }
                    }

                    // True when the install ended early or an exit broke the loop. It is false on
                    // timeout, and also when the install ends exactly on the last check, when the
                    // counter is 0.
                    if (secondsCounter > 0)
                    {
                        _logger?.LogInfo(() => $"IsPsdrInstalling was reset {secondsCounter}");
                    }
                }
            });
            tasks.Add(mftask);

            // container task of initial and mftask
            await Task.WhenAll(tasks.ToList());
            _logger?.LogInfo("all tasks done");

            // If we have attempted a cancel, we need to exit the Oobe - we are in the middle Exiting
            if (_oobeSetupHelper.ExitOobeSetup)
            {
                _logger?.LogInfo("ExitOobeSetup == true, we are returning here");
                return;
            }

            // Hp Smart is unable to find an installed or discoverable device.
            if (_oobeSetupHelper.CurrentDevice != null)
            {

                // An unassociated device keeps the user on this page. If CurrentDevice is null,
                // control instead falls through to NextButtonHandler, which logs and navigates
                // nowhere.
                if (_oobeSetupHelper.CurrentDevice?.IsAssociated != true)
                {

                    // Determine if we have come from PSDR before showing the ManualInstallPage
                    if (WaitingForPsdr)
                    {
                        // Install Driver failed.
                        _logger?.LogInfo(() => $"device is not associated show Manual Install, DriverResult:{_oobeSetupHelper.DriverResult}");
                        WaitingForPsdr = false;

                        // Which implies async completion before us
                        if (_oobeSetupHelper.CurrentState == OobeProgressStates.WaitingForPsdr)
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.WaitForPsdrFailed;
                        }

                        // Show cancel button to mimc K2
                        _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
                        _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
                    }

                    // Set the current page state to ManualInstall - this is for navigating back to this page if you quit and relaunch during the page flow.
                    _oobeSetupHelper.CurrentState = OobeProgressStates.ManualInstall;
                    _logger?.LogExit();
                    return;
                }
            }

            // If we are not done xfer off from psdr, go to next page
            if (!this.ShowCompleteCheckmark)
            {
                NextButtonHandler();
            }
            else
            {
                // PM has asked HPS to do the fake psdr success
                _logger?.LogInfo("device is associated - user needs to click OK on Success dialog");
            }
        }

        //////// Command Handlers/////////


        // v. 2.5.0 - Harmony - PSDR logging and behavior changes - Team Bolt 5 - Sep 11 through 18
        /// <summary>
        /// the event handler for the device settings button
        /// </summary>
        public async Task DeviceSettingsButtonHandler()
        {
            // Tracking runs only when a tracker exists and the cumulative state is non-empty. The
            // five-second delay and the flag below happen either way.
            var trackerInstance = TrackerSingleton.Instance;
            if (trackerInstance != null)
            {
                // max size per Integration Guide
                const int MaxCumulativeStateString = 512;

                var sbstate = _oobeSetupHelper.CumulativeStateString;
                if (sbstate.Length > 0)
                {
                    // matching code in PrinterInstalledViewModel
                    var substate = (sbstate.Length <= MaxCumulativeStateString) ? sbstate.ToString() : sbstate.ToString(sbstate.Length - MaxCumulativeStateString, MaxCumulativeStateString);

                    trackerInstance.LocalContext["cumulative_state"] = substate;
                    var screenName = ThisPageId.ToString();
                    await trackerInstance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, screenName, null, "DeviceSettinsButManualInstall", TrackerSingleton.Instance.LocalContext, null);
                    HelperObject.Logger.LogInfo($"Pepto ButtonClickedAsync {screenName} btn:DeviceSettinsButManualInstall localContext:{TrackerSingleton.Instance.LocalContext}");
                }
            }

            // WasOpenSettingsLaunched becomes true only five seconds after the click.
            await Task.Delay(5000);
            WasOpenSettingsLaunched = true;
        }
        public void NextButtonHandler()
        {
            // Does nothing once an exit has been requested.
            if (_oobeSetupHelper.ExitOobeSetup != true)
            {
                // Only an associated device with ManualInstallThenExit set marks the device
                // installed and goes home. An associated device without that flag goes to the
                // wait-for-printer page instead.
                if (_oobeSetupHelper.CurrentDevice?.IsAssociated == true && _oobeSetupHelper.ManualInstallThenExit)
                {
                    // extension claims device
                    _oobeSetupHelper.CurrentState = OobeProgressStates.DevInstalled;
                }

                // Reassigned before navigation so the target page receives this page's helper
                // through both the args and HelperObject.
                _oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
                this.HelperObject = this._oobeSetupHelper;

                if (_oobeSetupHelper.CurrentDevice?.IsAssociated == true  && _oobeSetupHelper.ManualInstallThenExit)
                {
                    _oobeSetupHelper.GoHome(_oobeArgs);
                }
                else     // Unable to find an installed or discoverable printer.
                {
                    // Hp Smart is unable to find an installed or discoverable printer.
                    if (_oobeSetupHelper.CurrentDevice != null)
                    {
                        // Because of an HPIZ-16090 - OOBE - Wi-Fi connection page not appearing after Skip button clicked
                        // we are no longer clearing CurrentDevice after a failed attempt to associated a device
                        // As a consequence we need new code to make sure we go to WaitForPrinter or back home correctly
                        _oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, _oobeArgs);
                    }
                    else
                    {
                        _logger?.LogInfo("_oobeSetupHelper.CurrentDevice == null Not going anywhere.");
                    }
                }
            }
        }

        /// <summary>
        /// the calback for the 'checkbox' dialog after psdr finishes
        /// </summary>
        public void InstallDriverSuccessOkButtonHandler()
        {
            // Cleared before navigating so a later Initialize does not take the success-dialog
            // branch.
            this.ShowCompleteCheckmark = false;
            _logger?.LogInfo("Success dialog OK button clicked handler");
            this.NextButtonHandler();
        }

        /// <summary>
        /// we were early in psdr, either it failed or no internet
        /// </summary>
        public void DriverUnavailableHandler()
        {
            // Navigates unconditionally, without checking ExitOobeSetup, unlike NextButtonHandler.
            _oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
            this.HelperObject = this._oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.OobeDriverUnavailable, _oobeArgs);
        }

        /// <summary>
        /// True while the computer has no print queue for the printer.
        /// </summary>
        public bool IsManualInstallNeeded => _oobeSetupHelper?.IsDeviceInstalled == false;
    }
}
