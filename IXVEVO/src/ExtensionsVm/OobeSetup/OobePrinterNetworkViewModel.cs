/*
 * Drives the out-of-box printer setup page where the user confirms which Wi-Fi network the printer
 * should join and supplies its security key. FirstTimeInit must run first, because it stores the
 * event args and setup helper that most property getters and handlers dereference. Initialize then
 * resets the page flags, refreshes the PC's current network through GetNewSsid, may ask the device
 * for 5 GHz support, and decides whether to stay on the page, offer the consent dialog or navigate
 * away. The button handlers share the helper's connected SSID, network info, security key and
 * progress state, and reach other setup pages through GoToPage. Check5GHzErrorHandler is the
 * common gate: when Display5GHzError is set it may navigate to the Wi-Fi password page and return
 * true, so callers stop their own flow.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Auth;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Bound page state lives in the properties below. Most setters go through the base class's
    /// SetProperty, while computed properties like ClientNetworkSsid and AccessNetwork are
    /// announced by name with OnPropertyChanged.
    /// </summary>
    public class OobePrinterNetworkViewModel : CancelPageViewModel
    {
        readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Null until FirstTimeInit runs. PlaceholderText and AccessNetwork read it without a null
        /// check.
        /// </summary>
        IResourceInstance _resourceInstance;
        bool _waitingForData;
        /// <summary>
        /// Assigned in FirstTimeInit. Getters such as PrinterModelName, ClientNetworkSsid and
        /// IsPhone dereference it unguarded, so reading them earlier throws NullReferenceException.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;
        ILogHelper _logger;
        /// <summary>
        /// Passed to every GoToPage call. Its OobeSetupHelper is reassigned before several
        /// navigations so the next page receives the current helper.
        /// </summary>
        OobeExtCommandEventArgs _oobeArgs;
        string _printerModelName;
        bool _showChangeNetworkButton;
        bool _showBackButton;
        bool _showChangeNetworkOverlay;
        bool _showChangePrinter;
        string _clientNetworkSsid;
        string _placeholderText;
        string _clientNetworkSecurityKey;
        bool _displaySecurityError;
        bool _showHelpInfoOverlay;
        bool _display5GHzError;
        bool _hidePasswordField;
        bool _enableConnectButton;
        bool _displayUserConsentDialog;
        bool _displayAccessingDialog;
        bool _displayAccessErrorDialog;
        bool _canRunDiagnostics;
        string _accessNetwork;
        bool _showPopupUI;
        bool _initializing;

        /// <summary>
        /// Only the logger and device manager are injected and checked here. The setup helper and
        /// args arrive later through FirstTimeInit.
        /// </summary>
        public OobePrinterNetworkViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobePrinterNetwork)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));

            _deviceManager = deviceManager;
            _logger = logger;
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool ShowChangeNetworkButton
        {
            get { return _showChangeNetworkButton; }
            set { SetProperty(ref _showChangeNetworkButton, value); }
        }

        public bool ShowBackButton
        {
            get { return _showBackButton; }
            set { SetProperty(ref _showBackButton, value); }
        }


        public bool ShowChangePrinter
        {
            get { return _showChangePrinter; }
            set { SetProperty(ref _showChangePrinter, value); }
        }


        public bool Initializing
        {
            get { return _initializing; }
            set { SetProperty(ref _initializing, value); }
        }

        public string PrinterModelName
        {
            get
            {
                // Recomputed on every read in priority order: current device model, then
                // discovered printer model, then the network display name. A value stored by the
                // setter is therefore overwritten on the next get.
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    _printerModelName = _oobeSetupHelper.CurrentDevice.ModelName;
                }
                else if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerModelName = _oobeSetupHelper.DiscoveredPrinterInfo.ModelName;
                }
                else
                {
                    _printerModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
                }
                return _printerModelName;
            }
            set
            {
                SetProperty(ref _printerModelName, value);
            }
        }

        public bool DisplayChangeNetworkDialog
        {
            get { return _showChangeNetworkOverlay; }
            set { SetProperty(ref _showChangeNetworkOverlay, value); }
        }

        public string ClientNetworkSsid
        {
            get 
            {
                // Not ethernet-only uses the helper's ConnectedSsid string. Ethernet-only falls
                // back to the SSID of ConnectedWifiNetworkInfo, which is null when no network info
                // is held.
                if(!_oobeSetupHelper.IsEthernetOnly)
                    _clientNetworkSsid = _oobeSetupHelper.ConnectedSsid;
                else
                    _clientNetworkSsid = _oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID;

                return _clientNetworkSsid; 
            }
            set { SetProperty(ref _clientNetworkSsid, value); }
        }

        public string ClientNetworkSecurityKey
        {
            get { return _clientNetworkSecurityKey; }
            set
            {
                // The Connect button follows the key unless the password field is hidden, which is
                // an open network. For example, "   " with a visible field disables Connect, while
                // any key with a hidden field enables it. The check reads HidePasswordField as it
                // stands at assignment time.
                if (HidePasswordField)
                {
                    EnableConnectButton = true;
                }
                else if (string.IsNullOrWhiteSpace(value))
                {
                    EnableConnectButton = false;
                }
                else
                {
                    EnableConnectButton = true;
                }

                SetProperty(ref _clientNetworkSecurityKey, value);
            }
        }

        public string PlaceholderText
        {
            get
            {
                // Loaded lazily from resources and cached. A null or empty result is fetched again
                // on each read.
                if (String.IsNullOrEmpty(_placeholderText))
                {
                    _placeholderText = _resourceInstance.GetString("NetworkNamePlaceholder/Text");
                }
                return _placeholderText;
            }

            set { SetProperty(ref _placeholderText, value); }
        }

        public bool DisplaySecurityError
        {
            get { return _displaySecurityError; }
            set { SetProperty(ref _displaySecurityError, value); }
        }

        public bool DisplayInfoHelpOverlay
        {
            get { return _showHelpInfoOverlay; }
            set { SetProperty(ref _showHelpInfoOverlay, value); }
        }

        public bool ShowPopupUI
        {
            get { return _showPopupUI; }
            set { SetProperty(ref _showPopupUI, value); }
        }

        public bool Display5GHzError
        {
            get { return _display5GHzError; }
            set { SetProperty(ref _display5GHzError, value); }
        }

        public bool EnableConnectButton
        {
            get { return _enableConnectButton; }
            set { SetProperty(ref _enableConnectButton, value); }
        }

        public bool DisplayUserConsentDialog
        {
            get { return _displayUserConsentDialog; }
            set { SetProperty(ref _displayUserConsentDialog, value); }
        }

        public bool DisplayAccessingDialog
        {
            get { return _displayAccessingDialog; }
            set { SetProperty(ref _displayAccessingDialog, value); }
        }

        public bool DisplayAccessErrorDialog
        {
            get { return _displayAccessErrorDialog; }
            set { SetProperty(ref _displayAccessErrorDialog, value); }
        }

        public bool HidePasswordField
        {
            get { return _hidePasswordField; }
            set 
            {
                // Only true changes EnableConnectButton; setting false leaves it as it was.
                // Disabling Connect for a visible field is left to the ClientNetworkSecurityKey
                // setter.
                if(value == true)
                {
                    EnableConnectButton = true;
                }
                SetProperty(ref _hidePasswordField, value);
            }
        }

        public bool IsPhone
        {
            get { return _oobeSetupHelper.IsPhone; }
        }

        public string AccessNetwork
        {
            get 
            {
                // Fills the resource template with the current SSID. When the SSID is empty, the
                // last formatted text (or null) is returned. Because there is no setter, callers
                // raise its change notice by name.
                if (!string.IsNullOrEmpty(ClientNetworkSsid))
                    _accessNetwork = string.Format(_resourceInstance.GetString("AccessNetworkParam"), ClientNetworkSsid);

                return _accessNetwork; 
            }
        }

        public bool CanRunDiagnostics
        {
            get { return _canRunDiagnostics; }
            set { SetProperty(ref _canRunDiagnostics, value); }
        }

        /// <summary>
        /// An async void handler, so callers cannot await it or observe its exceptions. Nothing
        /// happens except the final log line when ExitOobeSetup is set.
        /// </summary>
        public async void NextButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                DisplaySecurityError = false;
                bool isValid = false;
                // A non-empty key must pass ValidateSecurityKey against the current network info
                // before it is stored on the helper. An empty key is accepted and stored as
                // String.Empty, which covers open networks.
                if (!string.IsNullOrEmpty(ClientNetworkSecurityKey))
                {
                    if (_oobeSetupHelper.SetupUtils.ValidateSecurityKey(_oobeSetupHelper.ConnectedWifiNetworkInfo, ClientNetworkSecurityKey))
                    {
                        _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = ClientNetworkSecurityKey;
                        isValid = true;
                    }
                    else
                    {
                        DisplaySecurityError = true;
                    }
                }
                else
                {
                    _oobeSetupHelper.ConnectedWifiNetworkSecurityKey = String.Empty;
                    isValid = true;
                }

                if (isValid)
                {
                    // A temporary USB setup keeps its connection type; every other type becomes
                    // Wifi once the key is accepted.
                    if (_oobeSetupHelper.ConnectionTypeSelected != ConnectionType.TempUsb)
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    }
                    // Enterprise encryption is checked only when network info exists. It sends the
                    // user to the enterprise auth page with state EntAuthConnected instead of the
                    // 5 GHz check.
                    if (_oobeSetupHelper.ConnectedWifiNetworkInfo != null && await _oobeSetupHelper.IsEntEncryption(this._oobeSetupHelper.ConnectedWifiNetworkInfo.EncryptionType))
                    {
                        //Message: Go to the Enterprise Auth
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;
                        this._oobeSetupHelper.CurrentState = OobeProgressStates.EntAuthConnected;
                        _oobeSetupHelper.GoToPage(PageId.OobeWifiEnterpriseAuth, _oobeArgs);
                    }
                    else
                    {
                        Display5GHzError = _oobeSetupHelper.Check5GhzError();
                        // Check5GHzErrorHandler may already have navigated to the password page
                        // and returned true. In that case this handler must not navigate again.
                        var bDismissPopup = await Check5GHzErrorHandler();
                        if (!bDismissPopup)
                        {
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;

                            if (!Display5GHzError)
                            {
                                // The usual path once the key is accepted and no 5 GHz redirect
                                // happened.
                                _oobeSetupHelper.GoToPage(PageId.OobeConnections, _oobeArgs);
                            }
                            else
                            {
                                _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                            }
                        }
                    }
                }
            }

            // Runs on every call, including when ExitOobeSetup skipped all the work.
            _logger?.LogInfo(LogLevel.Debug4, () => { return "OobePrinterNetworkViewModel.NextButtonHandler: ExitOobeSetup=" + _oobeSetupHelper.ExitOobeSetup + " DisplaySecurityError=" + DisplaySecurityError; });
        }

        public void InfoButtonHandler()
        {
            DisplayInfoHelpOverlay = true;
        }

        public void InfoDismissHandler()
        {
            DisplayInfoHelpOverlay = false;
        }

        public void ChangeNetworkButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // If the user already chose Wi-Fi by hand, go straight back to network and
                // password selection instead of showing the change-network dialog.
                if (_oobeSetupHelper.UserSelectedWifi)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                    return;
                }
                DisplayChangeNetworkDialog = true;
            }
        }

        /// <summary>
        /// Must run before Initialize and before the view reads any helper-backed property. Throws
        /// when the args or their OobeSetupHelper are null.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if(_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));

            // Publishes the args and helper to the base class, where other members of the base can
            // reach them.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            // Copies the session-creation permission from the args onto the shared helper so later
            // pages see it.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Resets every flag, refreshes network info, then branches on CurrentState. Some states
        /// navigate away and return early before Initializing is set back to false.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();
            Initializing = true;
            // Configures the shell title bar: empty cancel title, Cancel routed to
            // CancelButtonHandler, and navigation and software back button hidden.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            Display5GHzError = false;
            _logger?.LogInfo(LogLevel.Debug3, () => { return $"Setting Display5GHzError:{Display5GHzError} :1"; });
            DisplayChangeNetworkDialog = false;
            DisplayInfoHelpOverlay = false;
            HidePasswordField = false;
            DisplayAccessingDialog = false;
            EnableConnectButton = true;
            DisplayUserConsentDialog = false;
            DisplayAccessErrorDialog = false;
            ShowBackButton = false;
            // Order matters here. EnableConnectButton is set true first, then this empty key, with
            // the field still visible, runs the setter and disables Connect again, so the page
            // starts with Connect off.
            ClientNetworkSecurityKey = string.Empty;
            ShowChangePrinter = false;
            ShowChangeNetworkButton = true;
            DisplaySecurityError = false;
            CanRunDiagnostics = false;
            // Overrides the false set just above: a failed attempt with wrong credentials reopens
            // the page with the security error shown.
            DisplaySecurityError = _oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailWrongCred;
            var setPrinter5GhzSupported = false;
            _logger?.LogInfo(LogLevel.Debug3, () => { return $"ConnectedWifinetworkInfo:{this._oobeSetupHelper.ConnectedWifiNetworkInfo}"; });
            // GetNewSsid updates the helper's network info. ClientNetworkSsid and AccessNetwork
            // are computed from it, so their change notices are raised explicitly.
            await GetNewSsid();
            OnPropertyChanged("ClientNetworkSsid");
            OnPropertyChanged("AccessNetwork");
            // The printer is queried for 5 GHz support only during a temporary USB setup with a
            // known device, and only when the PC's network is 5 GHz-capable and not dual band.
            if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.ConnectionTypeSelected == ConnectionType.TempUsb && this._oobeSetupHelper.ConnectedWifiNetworkInfo != null && this._oobeSetupHelper.ConnectedWifiNetworkInfo.Is5GhzSupported && !this._oobeSetupHelper.ConnectedWifiNetworkInfo.IsDualBandNetwork)
            {
                try
                {
                    // The result comes back through the callback into the local variable. If the
                    // call throws, the exception is logged and PrinterSupports5GhzNetwork is left
                    // unchanged.
                    await _deviceManager.DeviceOperationService.GetPrinter5GhzSupport((DeviceDataContract)_oobeSetupHelper.CurrentDevice, (value) => setPrinter5GhzSupported = value);
                    _oobeSetupHelper.PrinterSupports5GhzNetwork = setPrinter5GhzSupported;
                    _logger?.LogInfo(LogLevel.Debug3, () => { return $"GetPrinter5GhzSupport returns {_oobeSetupHelper.PrinterSupports5GhzNetwork}"; });
                }
                catch (Exception ex)
                {
                    _logger?.LogException("exception in GetPrinter5GhzSupport", ex);
                }
            }
            else
            {
                _logger?.LogInfo(LogLevel.Debug3, () => { return "GetPrinter5GhzSupport not called"; });
            }

            // An open network hides the password field, and through its setter enables Connect.
            // Missing network info compares as not None, so the field stays visible.
            HidePasswordField = (_oobeSetupHelper.ConnectedWifiNetworkInfo?.EncryptionType == WifiEncryptionType.None);
            _logger?.LogInfo(LogLevel.Debug3, () => { return $"ConnectedWifi EncryptionType:{_oobeSetupHelper.ConnectedWifiNetworkInfo?.EncryptionType} HidePasswordField:{HidePasswordField}"; });
            // Evaluated after the printer's 5 GHz support may have been updated above.
            Display5GHzError = _oobeSetupHelper.Check5GhzError();

            if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailWrongCred)
            {
                DisplaySecurityError = true;
                _logger?.LogInfo(LogLevel.Debug3, () => { return $"Coming to NetworkPage with AwcFailureWrongCred"; });
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ForceWifi)
            {
                ShowBackButton = true;
            }
            else
            {
                // Several beaconing printers were found, so the user is offered a way to pick
                // another one.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.BeacMultiple)
                {
                    ShowChangePrinter = true;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                // When the network was not found or was a 5 GHz type, the user is sent on the UI
                // thread to choose a network and password. The method returns at once, skipping
                // the consent and diagnostics steps.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailNetwNotFnd || _oobeSetupHelper.CurrentState == OobeProgressStates.AwcFailNetwType5)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { this._oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, this._oobeArgs); });
                    _logger?.LogExit(() => { return $"Display5GHzError: {Display5GHzError}, CurrentState: {_oobeSetupHelper.CurrentState}"; });
                    return;
                }
            }

            // Reached only when Check5GHzErrorHandler did not navigate. The state becomes
            // NetwPassword, diagnostics are enabled if available, and the consent dialog is
            // offered when a password is needed and no 5 GHz error is showing.
            if (!await Check5GHzErrorHandler())
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.NetwPassword;
                if (_oobeSetupHelper.Diagnostics != null && _oobeSetupHelper.Diagnostics.CanRunDiagnostics())
                    CanRunDiagnostics = true;

                if (!Display5GHzError && !HidePasswordField)
                {
                    DisplayUserConsentDialog = true;
                }

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
            }

            Initializing = false;
            _logger?.LogExit(() => { return $"Display5GHzError: {Display5GHzError}, DisplayUserConsentDialog: {DisplayUserConsentDialog} CurrentState: {_oobeSetupHelper.CurrentState}"; });
        }
        
        /// <summary>
        /// The two flags choose which overlays to close. Afterwards the network is refreshed, and
        /// the 5 GHz and consent checks are repeated.
        /// </summary>
        public async void ChangeNetworkDialogDoneHandler(bool bDismissChangeNetworkDialog, bool bDismiss5GHzDialog)
        {
            if (bDismissChangeNetworkDialog)
            {
                DisplayChangeNetworkDialog = false;
            }
            if (bDismiss5GHzDialog)
            {
                Display5GHzError = false;
                _logger?.LogInfo(LogLevel.Debug3, () => { return $"Setting Display5GHzError:{Display5GHzError} :2"; });
            }
            // ConnectedSsid is cleared so the refresh must rediscover it, and two attempts are
            // made. If both come back empty the old value is restored; for example, an old
            // "HomeNet" stays "HomeNet".
            string oldSsid = _oobeSetupHelper.ConnectedSsid;
            _oobeSetupHelper.ConnectedSsid = string.Empty;
            await GetNewSsid();
            if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                await GetNewSsid();
            }
            if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                _oobeSetupHelper.ConnectedSsid = oldSsid;
            }
            if (_oobeSetupHelper.ConnectedWifiNetworkInfo != null)
            {
                // Skipped when no network info exists, which leaves the password field as it was.
                HidePasswordField = _oobeSetupHelper.ConnectedWifiNetworkInfo.EncryptionType == WifiEncryptionType.None;
            }

            DisplayChangeNetworkDialog = false;
            OnPropertyChanged("ClientNetworkSsid");
            OnPropertyChanged("AccessNetwork");

            bool bDismiss5GHzPopup = false;
            if (bDismissChangeNetworkDialog)
            {
                // The 5 GHz check is re-run only when the change-network dialog was dismissed.
                // Otherwise bDismiss5GHzPopup stays false and only the consent rule applies.
                Display5GHzError = _oobeSetupHelper.Check5GhzError();
                bDismiss5GHzPopup = await Check5GHzErrorHandler();
            }

            if (!bDismiss5GHzPopup)
            {
                if (!HidePasswordField)
                {
                    DisplayUserConsentDialog = true;
                }
            }
        }

        public void ChangeConnectionButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
            }
        }

        public void ChangePrinterButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeSelectBeaconingPrinter, _oobeArgs);
            }
        }

        /// <summary>
        /// Replaces the accessing dialog with the result: a passphrase read on Success, or the
        /// error dialog otherwise. Missing Diagnostics is handled the same way as a failed read.
        /// </summary>
        public async void YesConsentHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                DisplayUserConsentDialog = false;
                DisplayAccessingDialog = true;
                // The consent dialog can be shown even when Diagnostics is missing, so a missing
                // Diagnostics is treated like a failed read.
                var result = _oobeSetupHelper.Diagnostics != null ? await _oobeSetupHelper.Diagnostics.GetWirelessPassPhrase() : null;
                if (result != null && result.result == Diagnostics.Abstractions.HPPsdrResult.Success)
                {
                    DisplayAccessingDialog = false;
                    // Setting the key through the property enables Connect for a visible field.
                    // NextButtonHandler is then called without awaiting, so the tracking below
                    // runs while it continues.
                    ClientNetworkSecurityKey = result.passphrase;
                    NextButtonHandler();
                }
                else
                {
                    DisplayAccessingDialog = false;
                    DisplayAccessErrorDialog = true;
                }

                // Track Request to Access Connected Network Passphrase (User Interaction) 
                if (TrackerSingleton.Instance?.PdsmqApi != null)
                {
                    // A declined UAC prompt or a stopped service is tracked as declined. Every
                    // other outcome, including a null result, is tracked as accepted.
                    if (result != null && result.result == Diagnostics.Abstractions.HPPsdrResult.FailedUacDeclined || result != null && result.result == Diagnostics.Abstractions.HPPsdrResult.FailedPSDrNTServiceNotRunning)

                    {
                        TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(
                            TrackerSingleton.Instance.AppFlow, buttonId: null, pageName: PageId.OobeConnectionWifi.ToString(), extent1: null, element: "UACpromptDeclined");
                    }
                    else
                    {
                        TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(
                            TrackerSingleton.Instance.AppFlow, buttonId: null, pageName: PageId.OobeConnectionWifi.ToString(), extent1: null, element: "UACpromptAccepted");
                    }
                }

            }
        }

        /// <summary>
        /// Declining consent turns Connect off until a non-blank key is typed.
        /// </summary>
        public void NoConsentHandler()
        {
            DisplayUserConsentDialog = false;
            EnableConnectButton = false;
        }

        public void DismissErrorHandler()
        {
            DisplayAccessErrorDialog = false;
        }

        /// <summary>
        /// After the helper's CheckIfOnWifiNetwork, work continues only when ConnectedSsid is
        /// non-empty. It then lists available networks for that SSID to refresh
        /// ConnectedWifiNetworkInfo and PcHasWifiAdapter.
        /// </summary>
        async Task GetNewSsid()
        {
            _logger?.LogEnter();
            await _oobeSetupHelper.CheckIfOnWifiNetwork();
            //  Check for current wifi card
			if (!string.IsNullOrEmpty(this._oobeSetupHelper.ConnectedSsid))
			{
                _logger?.LogInfo(LogLevel.Debug3, () => { return $"GetNewSsid ConnectedSsid:{this._oobeSetupHelper.ConnectedSsid}"; });
	            List<IWifiNetworkInfo> wifiNetworkInfoList = await _oobeSetupHelper.WifiAdapter.GetAvailableNetworksAsync(this._oobeSetupHelper.ConnectedSsid, true);
                // A null or empty list marks the PC as having no Wi-Fi adapter, and the existing
                // network info is left unchanged.
                if (wifiNetworkInfoList != null && wifiNetworkInfoList.Count > 0)
                {
                    _oobeSetupHelper.PcHasWifiAdapter = true;
                    foreach (IWifiNetworkInfo net in wifiNetworkInfoList)
                    {
                        if (net.IsCurrentWifiNetwork)
                        {
                            _logger?.LogInfo(LogLevel.Debug3, () => { return $"GetNewSsid IsCurrentWifiNetwork:{net.IsCurrentWifiNetwork}"; });
                            // The first current-network entry replaces the info when none is held
                            // or its SSID differs. A later entry with the same SSID but different
                            // 5 GHz support marks the network dual band and ends the loop. For
                            // example, a 2.4 GHz entry followed by a 5 GHz entry with the same
                            // SSID becomes dual band.
                            if (this._oobeSetupHelper.ConnectedWifiNetworkInfo == null || this._oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID != net.SSID)
                            {
                                this._oobeSetupHelper.ConnectedWifiNetworkInfo = net;
                                _logger?.LogInfo(LogLevel.Debug3, () => { return $"GetNewSsid ConnectedWifiNetworkInfo Not Null:{this._oobeSetupHelper.ConnectedWifiNetworkInfo}"; });
                            }
                            else if (this._oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID == net.SSID && this._oobeSetupHelper.ConnectedWifiNetworkInfo.Is5GhzSupported != net.Is5GhzSupported)
                            {
                                this._oobeSetupHelper.ConnectedWifiNetworkInfo.IsDualBandNetwork = true;
                                _logger?.LogInfo(LogLevel.Debug3, "DualBand is True", true);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _oobeSetupHelper.PcHasWifiAdapter = false;
                }
			}
            _logger?.LogExit();
        }


        /// <summary>
        /// Returns true only after it has navigated to the password page. Returns false immediately
        /// when Display5GHzError is off.
        /// </summary>
        async Task<bool> Check5GHzErrorHandler()
        {
			_logger?.LogEnter(() => { return $"Display5GHzError:{Display5GHzError}"; });
            if (Display5GHzError)
            {
                if (await this._oobeSetupHelper.CheckIfOnWifiNetwork() && this._oobeSetupHelper.ConnectedWifiNetworkInfo != null)
                {
                    // A 5 GHz-only network blocks the printer, so the user is redirected on the UI
                    // thread. A dual-band or non-5 GHz network clears the flag instead, and the
                    // method returns false.
                    if(_oobeSetupHelper.ConnectedWifiNetworkInfo.Is5GhzSupported && !this._oobeSetupHelper.ConnectedWifiNetworkInfo.IsDualBandNetwork)
                    {
                        _logger?.LogExit(() => { return $"on 5G wifi : Display5GHzError: {Display5GHzError}, CurrentState: {_oobeSetupHelper.CurrentState} going to OobeSelectWifiPassword"; });
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => { this._oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, this._oobeArgs); });
                        return true;
                    }
                    else
                    {
                        // if DualBand or not Supported then keep Display5GHzError false.
                        Display5GHzError = false;
                    }
                }
                else
                {
                    // Not on Wi-Fi, or no network info, also sends the user to choose a network
                    // and password.
                    _logger?.LogExit(() => { return $"on ethernet Display5GHzError: {Display5GHzError}, CurrentState: {_oobeSetupHelper.CurrentState} going to OobeSelectWifiPassword"; });
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => { this._oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, this._oobeArgs); });
                    return true;
                }
            }
            _logger?.LogExit("ret false");
            return false;
        }
    }
}
