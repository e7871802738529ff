/*
 * View model for an out-of-box setup page that asks the user to reset a printer's beacon and then
 * searches for beaconing printers again. FirstTimeInit must run first: it stores the setup helper,
 * event args and resource instance that every later member reads. Initialize resets the page flags
 * and shows the reset help web page, whose callbacks reach HandleCallback to either start the
 * search or go back. NextButtonHandler polls Wi-Fi and then BLE discovery, and
 * CheckFoundBeaconingPrinters picks a printer from the results and navigates to the found page or
 * to a printer selection page. If nothing is found, the error dialog offers a retry through
 * TryAgainHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.OwsCommunication.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeResetBeaconViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private readonly IAppSettings _appSettings;
        private readonly IHPSystemUtilities _hpSystemUtilities;
        private readonly IDeveloperSettings _developerSettings = null;
        private ILogonService _logonService;
        private readonly IHPLauncher _launcher;
        private IOobeSetupHelper _oobeSetupHelper;
        private bool _isFlowCancelled;
        private IOwsCommunication _owsLib;
        private string _lastProductStatusAsText = string.Empty;
        private string _lastOobeStatusAsText = string.Empty;
        private readonly ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;

        /// <summary>
        /// Five dependencies are required and throw ArgumentNullException when null; developer
        /// settings are optional. WaitingForData is set to true before the checks, so the page
        /// starts in its loading state.
        /// </summary>
        public OobeResetBeaconViewModel(
            IDeviceManager deviceManager,
            IHPLauncher launcher,
            IAppSettings appSettings,
            IHPSystemUtilities hpSystemUtilities,
            ILogHelper logger,
            IDeveloperSettings developerSettings = null
            )
            : base(PageId.OobeResetBeacon)
        {
            WaitingForData = true;
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            if (launcher == null)
            {
                throw new ArgumentNullException(nameof(launcher));
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            if (hpSystemUtilities == null)
            {
                throw new ArgumentNullException(nameof(hpSystemUtilities));
            }

            _deviceManager = deviceManager;
            _logger = logger;
            _developerSettings = developerSettings;
            _appSettings = appSettings;
            _hpSystemUtilities = hpSystemUtilities;
            _logonService = null;
            _launcher = launcher;
        }

        public bool IsFlowCancelled
        {
            get
            {
                // Reads the setup helper's exit flag and caches it in the field on every get; the
                // helper exists only after FirstTimeInit.
                return _isFlowCancelled = _oobeSetupHelper.ExitOobeSetup;
            }
        }

        private string _navigateUri;
        public string NavigateUri
        {
            get { return _navigateUri; }
            set { SetProperty(ref _navigateUri, value); }
        }

        private bool _waitingForData;
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        private bool _showFindingDialog;
        public bool ShowFindingDialog
        {
            get { return _showFindingDialog; }
            set { SetProperty(ref _showFindingDialog, value); }
        }

        private bool _showResetWebview;
        public bool ShowResetWebview
        {
            get { return _showResetWebview; }
            set { SetProperty(ref _showResetWebview, value); }
        }

        private bool _showResetErrorDialog;
        public bool ShowResetErrorDialog
        {
            get { return _showResetErrorDialog; }
            set { SetProperty(ref _showResetErrorDialog, value); }
        }

        /// <summary>
        /// Hides the error dialog and repeats the full search; as async void, the caller cannot
        /// await it or observe its exceptions.
        /// </summary>
        public async void TryAgainHandler()
        {
            ShowResetErrorDialog = false;
            await NextButtonHandler();
        }

        /// <summary>
        /// Reloads the help web page and resets the dialog flags through Initialize.
        /// </summary>
        public async void ShowMeHowHandler()
        {
            await Initialize();
        }

        public bool IsGettingCommands { get; set; }

        /// <summary>
        /// Stores the helper from the event args and also publishes it as HelperObject and
        /// ExtensionEventArgs for the base page. A null helper or a null owsLib throws
        /// ArgumentNullException, the latter only after the other fields are already assigned.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs, IOwsCommunication owsLib)
        {
            _logger?.LogEnter(nameof(FirstTimeInit));
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;

            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            _owsLib = owsLib;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartApp);

            if (_owsLib == null)
            {
                throw new ArgumentNullException(nameof(_owsLib));
            }
            _logger?.LogExit(nameof(FirstTimeInit));

        }

        /// <summary>
        /// Only URIs with the hpsmart scheme are acted on; any other scheme, or a path with neither
        /// marker, is just logged.
        /// </summary>
        public async Task HandleCallback(Uri uri)
        {
            _logger?.LogEnter(() => $"HandleCallback uri:{uri}");
            if (uri.Scheme == "hpsmart")
            {
                if (uri.AbsolutePath.Contains("continue"))
                {
                    await NextButtonHandler();
                }
                else if (uri.AbsolutePath.Contains("back"))
                {
                    // Navigation runs on the UI thread, after the helper is written back onto the
                    // event args so the target page receives the current state.
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;

                        //picking up a different backpath from the one for offline unboxing
                        if (_oobeSetupHelper.CurrentState == OobeProgressStates.BeacMultiple)
                        {
                            _oobeSetupHelper.GoToPage(IXVEVO.ExtensionViewModels.CommonUi.PageId.OobeSelectBeaconingPrinter, _oobeArgs);
                        }
                        else
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                        }
                    });
                }
            }
            _logger?.LogExit(nameof(HandleCallback));
        }

        public async Task NextButtonHandler()
        {
            _logger?.LogEnter();
            // The finding dialog stays visible on success; CheckFoundBeaconingPrinters hides it
            // before navigating.
            ShowFindingDialog = true;
            // SMB printers are included when the app runs as SMB or the developer custom feature
            // named here is enabled. The same flag is passed as smbOnly, so when it is true the
            // search is limited to SMB printers.
            bool includeSmb = _oobeArgs.IsAppSmb ? true : (true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode"));
            bool bFound = false;
            // The pre-decrement gives four passes at most (retries 4, 3, 2, 1), and the loop stops
            // early once a printer is accepted.
            for (int retries = 5; --retries > 0 && !bFound; )
            {
                // Give the printer some time to complete its bonjour
                // 12 secs works well in testing
                int secs = 12000 / retries;
                _logger?.LogInfo(LogLevel.VeryVerbose, () => $"await {secs} retries:{retries}");
                await Task.Delay(secs);
                List<SmartAppDeviceDataContract> bcnPrinters = await _oobeSetupHelper.SetupUtils.FindBeaconingPrinters(_oobeSetupHelper.ConnectedSsid, includeSmb: includeSmb, smbOnly: includeSmb);
                if (bcnPrinters != null && bcnPrinters.Count > 0)
                {
                    bFound = await CheckFoundBeaconingPrinters(bcnPrinters);
                }
                else { _logger?.LogInfo(LogLevel.VeryVerbose, () => $"wifi bcnPrinters {bcnPrinters?.Count}"); }
                // BLE discovery is tried only when the Wi-Fi results gave no match, and the same
                // list reference is checked again afterwards.
                if (!bFound)
                {
                    try
                    {
                        await _oobeSetupHelper.SetupUtils.FindBeaconingBlePrinters(bcnPrinters, includeSmb, smbOnly:includeSmb);
                    }
                    catch (NotSupportedException _nse) { _logger?.LogException("BLE not supported", _nse); }
                    if (bcnPrinters != null && bcnPrinters.Count > 0)
                    {
                        bFound = await CheckFoundBeaconingPrinters(bcnPrinters);
                    }
                    else { _logger?.LogInfo(LogLevel.VeryVerbose, () => $"ble bcnPrinters {bcnPrinters?.Count}"); }
                }
            }
            // After all four passes fail, the finding dialog is swapped for the error dialog,
            // whose retry calls TryAgainHandler.
            if (!bFound)
            {
                ShowFindingDialog = false;
                ShowResetErrorDialog = true;
            }
            _logger?.LogExit(()=>$"NextButtonHandler {_oobeSetupHelper.CurrentDevice}", true);
        }

        /// <summary>
        /// Returns false only for a null or empty list. Any non-empty list leads to a navigation
        /// and returns true, which ends the polling loop in NextButtonHandler.
        /// </summary>
        private async Task<bool> CheckFoundBeaconingPrinters(List<SmartAppDeviceDataContract> bcnPrinters)
        {
            _logger?.LogEnter();
            bool foundBcn = false;

            if (bcnPrinters == null)
            {
                return false;
            }

            // A UUID matching one of the helper's ResetBeaconPrinters is preferred over every
            // other rule.
            var samePrinter = bcnPrinters.FirstOrDefault(d => _oobeSetupHelper.ResetBeaconPrinters.Any(r => r.Uuid == d.Uuid));
            if (samePrinter != null)
            {
                _logger?.LogInfo(LogLevel.Debug,"Found a matching UUID");
                foundBcn = true;
            }
            else if (bcnPrinters.Count == 1)
            {
                _logger?.LogInfo(LogLevel.Debug, "Found a single beaconing printer");
                samePrinter = bcnPrinters[0];
                foundBcn = true;
            }
            else if (bcnPrinters.Count > 1)
            {
                // With several printers and no UUID match, a looser match is tried: equal UUID,
                // equal non-empty Wi-Fi ProductSku, equal DisplayName or equal ModelName. The
                // first candidate in list order that matches any rule wins.
                samePrinter = bcnPrinters.FirstOrDefault(d => _oobeSetupHelper.ResetBeaconPrinters.Any(
                    r => r.Uuid == d.Uuid 
                    ||  (!string.IsNullOrEmpty(r.Discovery?.WiFi?.ProductSku) && r.Discovery?.WiFi?.ProductSku == d.Discovery?.WiFi?.ProductSku)
                    || (r.DisplayName == d.DisplayName)
                    || (r.ModelName == d.ModelName)));
                if (samePrinter != null)
                {
                    _logger?.LogInfo(LogLevel.Debug,"Found a matching UUID or ProductSku");
                    foundBcn = true;
                }
            }

            // Several printers with no match: the whole list goes into WifiNetworksList and the
            // user picks one on the selection page. This still counts as found so that the search
            // stops.
            if (samePrinter == null && bcnPrinters.Count > 0)
            {
                _oobeSetupHelper.WifiNetworksList = bcnPrinters;
                // The helper is written back to the args and HelperObject before GoToPage, so the
                // next page gets the updated list.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    ShowFindingDialog = false;
                    _oobeSetupHelper.GoToPage(IXVEVO.ExtensionViewModels.CommonUi.PageId.OobeSelectBeaconingPrinter, _oobeArgs);
                });
                foundBcn = true;
            }
            else if (samePrinter != null)
            {
                // The display name is the Wi-Fi SSID minus its first 12 characters. When there is
                // no Wi-Fi SSID of at least 12 characters, the printer's display name is used.
                var ssid = samePrinter.Discovery?.WiFi?.Ssid;
                // For example, a 20-character SSID yields its last 8 characters. A shorter SSID
                // falls back to DisplayName, then to the short SSID itself, then to an empty
                // string.
                var name = (ssid != null && ssid.Length >= 12) ? ssid.Substring(12) : (samePrinter.DisplayName ?? ssid ?? string.Empty);
                _oobeSetupHelper.NetworkPrinterDisplayName = name;

                // The prefix is added unless the name already starts with either of these two
                // strings; an empty name becomes just the prefix.
                if (!name.StartsWith("IXVEVO ", StringComparison.Ordinal) && !name.StartsWith("Velvito", StringComparison.Ordinal))
                {
                    _oobeSetupHelper.NetworkPrinterDisplayName = "IXVEVO " + name;
                }

                // The chosen printer becomes the helper's PrinterInfo, which the found page reads
                // through the args passed to GoToPage.
                _oobeSetupHelper.PrinterInfo = samePrinter;

                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ShowFindingDialog = false;
                    _oobeSetupHelper.GoToPage(IXVEVO.ExtensionViewModels.CommonUi.PageId.OobePrinterFound, _oobeArgs);
                });
                foundBcn = true;
            }
            else
            {
                foundBcn = false;
            }

            _logger?.LogExit(()=>$"ret {foundBcn}");
            return foundBcn;
        }

        public async Task Initialize()
        {
            _logger?.LogEnter("OobeResetBeaconViewModel Initialize", true);

            // Nothing is reset or shown once the helper reports that setup is being exited.
            if (_oobeSetupHelper.ExitOobeSetup == false)
            {
                // All dialogs and the web view are cleared first, so a repeat call from
                // ShowMeHowHandler starts from a clean page.
                NavigateUri = null;
                WaitingForData = false;
                ShowFindingDialog = false;
                ShowResetErrorDialog = false;
                ShowResetWebview = false;

                if (_oobeSetupHelper.ResetBeaconHelpStrings?.Any() == true)
                {
                    // Only the first help entry's Value is used as the web page address.
                    string uriString = _oobeSetupHelper.ResetBeaconHelpStrings.First().Value;
                    // refresh IXVEVO authentication Cookies 
                    if (!string.IsNullOrEmpty(uriString))
                    {
                        // Cookies are refreshed for that address before NavigateUri is set, so the
                        // web view loads with them in place; an empty address skips the refresh
                        // but is still assigned.
                        await Utilities.UpdateCookiesWithWebView(uriString, _appSettings, _logger, _hpSystemUtilities);

                    }
                    NavigateUri = uriString;
                    ShowResetWebview = true;
                    // Records this page's state in the helper's running state string, with a
                    // trailing comma as separator.
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.ResetBeac.ToString() + ",");
                }

                // The title bar uses the resource string for the setup title and the initialize
                // page id, and navigation and the software back button are hidden. This leaves the
                // web page callbacks as the only way to go back.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(_resourceInstance.GetString("OobeSetup"), PageId.OobeInitialize, false, false, null);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
                ShowCancelConfirmation = false;
                WaitingForData = false;
            }
            _logger?.LogExit("OobeResetBeaconViewModel Initialize", true);

        }
    }
}
