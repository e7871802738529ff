/*
 * Runs the first page of printer setup: it takes the launch arguments, records start analytics,
 * settles the starting progress state and then searches for a printer before handing off to the
 * next page. FirstTimeInit must run first, because it stores the arguments, the shared setup
 * helper and the string resources that every other method dereferences without a null check.
 * Initialize passes control through HandleLaunchFrom, the picked-device handlers and
 * CheckNetworkConnectivity. These fan out to HandleBeaconingList, FindDiscoveredPrinters and
 * StartupDeviceHelp. Each search path ends in GoToPage or GoHome, usually on the UI thread right
 * after WaitingForData is cleared. State that must survive re-entry into this page, such as
 * CurrentState, BeaconingSearchDone, WifiNetworksList and CumulativeStateString, lives on the
 * helper rather than here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using HPResourceInstance.Abstractions;
using System.Threading;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using static IXVEVO.Jarvis.DeviceSvcs.DeviceDataContractExtensions;
using static IXVEVO.Jarvis.Discovery.DeviceSsidChecker;
using HpConnected.Portable;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// HelperObject, ShowCancelConfirmation and ThisPageId come from the base class. This class
    /// points HelperObject at the setup helper again before most navigations, so the base class and
    /// the next page see the same helper instance that the arguments carry.
    /// </summary>
    public class OobeInitializeViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Holds the localized strings for the setup module. It is filled in FirstTimeInit and
        /// later read for the title and the "SearchForPrinters/Text" and "ConnectToOws/Text"
        /// messages, so calling Initialize before FirstTimeInit would dereference null.
        /// </summary>
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        /// <summary>
        /// Taken from the launch arguments in FirstTimeInit. It carries the flow's state between
        /// pages: progress state, selected device, search results and the cumulative state string.
        /// It is also the object every navigation call goes through.
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;
        private readonly ILogHelper _logger;
        private readonly Jarvis.DevSettings.IDeveloperSettings _devSettings;
        /// <summary>
        /// Passed unchanged to every GoToPage and GoHome call. Before navigating, most paths write
        /// the helper back into its OobeSetupHelper property so the target page receives the
        /// current helper.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// Reusable buffer for FindDiscoveredPrinters. It is created on first use and cleared on
        /// later calls, so results from an earlier search never mix with a new one.
        /// </summary>
        private List<SmartAppDeviceDataContract> _deviceList;
        private string _initializingText;

        /// <summary>
        /// Request body for the device help lookup, with one entry per expired-beacon printer.
        /// CreateLookupList builds it and ClearSession drops it.
        /// </summary>
        private Jarvis.SwaggerSvcs.Device.Deviceinforeq_inner[] _lookupDeviceSession;
        /// <summary>
        /// Cached client for the device help service. StartupDeviceHelp creates it only when it is
        /// null, so later lookups reuse the same client and its 30 second timeout.
        /// </summary>
        private Jarvis.SwaggerSvcs.Device.DeviceSwaggerClient _lookupDeviceSwaggerClient;
        /// <summary>
        /// Raised when a consent URL or a help lookup needs internet that is missing. RetryHandler
        /// clears it once the connection returns, and the USB path treats it as a pending dialog
        /// that blocks navigation.
        /// </summary>
        private bool _showInternetConnectionError;
        /// <summary>
        /// Set through the callback given to CheckSmbOwsOptions. Several branches read it right
        /// after that call and skip their own navigation while the modal is showing.
        /// </summary>
        private bool _showSmbPrinterModal;
        private string _screenDetails;
        private bool _showScreenDetails;

        /// <summary>
        /// ShowPrinterConsent opens the consent dialog. PrinterConsentUrl keeps the URL so that a
        /// retry after a lost connection can reopen the dialog without asking for the URL again.
        /// </summary>
        private bool _showPrinterConsent;
        private string _printerConsentUrl;

        /// <summary>
        /// Each dependency is checked in turn, logger first, so when several are null the exception
        /// names the logger. PageId.OobeInitialize is handed to the base class as this page's id.
        /// </summary>
        public OobeInitializeViewModel(IDeviceManager deviceManager, Jarvis.DevSettings.IDeveloperSettings devSettings, ILogHelper logger)
            : base(PageId.OobeInitialize)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _logger = logger;

            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;
            if (devSettings == null)
            {
                throw new ArgumentNullException(nameof(devSettings));
            }
            _devSettings = devSettings;
        }

        /// <summary>
        /// Progress flag for the view. Initialize sets it to true before the search, and each
        /// navigation path sets it back to false right before leaving the page.
        /// </summary>
        public bool WaitingForData
        {
            get => _waitingForData;
            set => SetProperty(ref _waitingForData, value);
        }

        /// <summary>
        /// Status text under the progress indicator. Initialize resets it to empty, and the search
        /// steps replace it with the "SearchForPrinters/Text" or "ConnectToOws/Text" resource.
        /// </summary>
        public string InitializingText
        {
            get =>  _initializingText;
            set => SetProperty(ref _initializingText, value);
        }

        /// <summary>
        /// Debug text naming the current step. Initialize enables it only when the
        /// "ShowScreenNames" custom feature is on, and later steps update the text only while
        /// ShowScreenDetails is true.
        /// </summary>
        public string ScreenDetails
        {
            get => _screenDetails;
            set => SetProperty(ref _screenDetails, value);
        }

        public bool ShowScreenDetails
        {
            get => _showScreenDetails;
            set => SetProperty(ref _showScreenDetails, value);
        }

        public bool ShowInternetConnectionError
        {
            get => _showInternetConnectionError;
            set => SetProperty(ref _showInternetConnectionError, value);
        }

        public bool ShowSmbPrinterModal
        {
            get => _showSmbPrinterModal;
            set => SetProperty(ref _showSmbPrinterModal, value);
        }

        public bool ShowPrinterConsent
        {
            get => _showPrinterConsent;
            set => SetProperty(ref _showPrinterConsent, value);
        }

        public string PrinterConsentUrl
        {
            get => _printerConsentUrl;
            set => SetProperty(ref _printerConsentUrl, value);
        }

        /// <summary>
        /// Must run before OnLoadedHandler, Initialize and the handlers, since they use the stored
        /// arguments and helper. It throws ArgumentNullException when the arguments or the helper
        /// inside them are null, and it leaves the earlier fields unchanged when that happens.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            _logger.LogEnter(nameof(OobeInitializeViewModel) + "::" + nameof(FirstTimeInit));

            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;

            _oobeSetupHelper = _oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }
            // The helper receives this page's logger and developer settings. Later helper calls
            // such as the SeahawkMode checks read DeveloperSettings through it.
            _oobeSetupHelper.Logger = _logger;
            _oobeSetupHelper.DeveloperSettings = _devSettings;
            HelperObject = _oobeSetupHelper;

            // Resources are fetched before the title bar below needs the localized "OobeSetup"
            // string.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);


            if (_deviceManager != null)
            {
                // Hands the device manager and its watcher to the helper. Initialize's
                // StartDeviceWatcher call and the later pages then work with the same watcher.
                _oobeSetupHelper.DeviceManager = _deviceManager;
                _oobeSetupHelper.DeviceWatcher = _deviceManager.DeviceWatcher;
            }

            // Navigation is hidden before any branch runs, so no launch source can show the back
            // controls while setup starts.
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            // Each launch source records its own start timestamp and analytics event. Unknown
            // sources fall into the plain OOBE flow.
            if (_oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignin.ToString()) 
            {
                // The timestamp uses the round-trip "O" format, so its string sorts and parses
                // back to the same local time. The key name tells which flow started it.
                _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_EnrollAndConnect_SignInFlow", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "PostOobe-v01", "/",
                   nameof(DataCollector.Instance.StartDeeplinkSignInFlow));
                
            }
            else if(_oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignup.ToString())
            {
                _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_EnrollAndConnect_SignUpFlow", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "PostOobe-v01", "/", 
                   nameof(DataCollector.Instance.StartDeeplinkSignUpFlow));
            }
            else if (_oobeArgs.LaunchFrom == MNSSource.Deeplink.ToString())
            {
                _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_EnrollAndConnect_AddPrinterFlow", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "PostOobe-v01", "/",
                   nameof(DataCollector.Instance.StartDeeplinkAddPrinterFlow));
            }
            else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkFinishSetup.ToString())
			{
				// Finish-setup deeplinks get their own start key but reuse the "PostOobe-v01"
				// screen name of the other deeplink flows.
				_oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_EnrollAndConnect_FinishSetupFlow", DateTime.Now.ToString("O") ?? ""));
				DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "PostOobe-v01", "/",
				   nameof(DataCollector.Instance.StartDeeplinkFinishSetupFlow));
			}
            else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLaunch.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingTile.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingPerson.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingToast.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingProtocol.ToString()||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkFax.ToString()||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkShortcuts.ToString())
            {
                _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_UserOnboarding_Flow", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "UserOnboarding-v01", "/", 
                   nameof(DataCollector.Instance.StartUserOnboardingFlow));
            }
            else
            {
                // A null or empty LaunchFrom matches none of the comparisons above, so it lands
                // here and is recorded as the plain OOBE flow.
                _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OOBE_Flow", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", 
                   nameof(DataCollector.Instance.StartOobeFlow));
            }

            // Copied here so that the USB path can later decide between starting an OWS session
            // and going home.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;

            // Cancel confirmation is switched off for this page. Initialize switches it off again
            // when it starts a search.
            ShowCancelConfirmation = false;
            if (!String.IsNullOrEmpty(_oobeArgs.OobeSetupModel))
            {
                // MatchModel is only overwritten by a non-empty model, so an empty value keeps
                // whatever the helper already had.
                _oobeSetupHelper.MatchModel = _oobeArgs.OobeSetupModel;
            }
            if (!String.IsNullOrEmpty(_oobeArgs.LaunchFrom))
            {
                _oobeSetupHelper.LaunchContext = _oobeArgs.LaunchFrom;
            }
            else
            {
                // A missing launch source is only logged. The flow continues, and the helper's
                // LaunchContext keeps its previous value.
                _logger?.LogError("pepto _oobeSetupHelper.LaunchContext : UNKNOWN");
            }


            if (_oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLaunch.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingTile.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingPerson.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingToast.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingProtocol.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignin.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignup.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLogout.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkFax.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkShortcuts.ToString())
            {
                // Onboarding and deeplink account flows show an empty title. All others show the
                // setup title.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(string.Empty, PageId.OobeInitialize, false, false, null, false, false, false, false);
            }
            else
            {
                // The setup title needs the resource instance loaded above. This is why the
                // resources are fetched before this point.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(_resourceInstance.GetString("OobeSetup"), PageId.OobeInitialize, false, false, null, false, false, false, false);
            }
            // nameof evaluates to "LaunchFrom", so the entry is recorded under the key
            // "LaunchFrom", with an empty string when the value is null.
            _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>(nameof(_oobeArgs.LaunchFrom), _oobeArgs.LaunchFrom ?? ""));
            // The launch source is appended as a single parameter. For example, a launch from
            // NoNetworkFlow records "oobeLaunchFrom=NoNetworkFlow", and a null source records
            // "oobeLaunchFrom=".
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ModuleInitialized, DataCollector.Instance.CurrentScreen, null, "/", null, null, null, "oobeLaunchFrom=" + _oobeArgs.LaunchFrom);

            _logger.LogExit(nameof(OobeInitializeViewModel) + "::" + nameof(FirstTimeInit));
        }

        /// <summary>
        /// Retries only when internet is now available. A pending consent URL reopens the consent
        /// dialog, and otherwise a shown connection error reruns Initialize.
        /// </summary>
        public async void RetryHandler()
        {
            // While internet is still unavailable, nothing changes. The error flag stays set, so
            // the view keeps showing the same dialog.
            if (_oobeSetupHelper.ConnectionHelper.IsInternetAvailable())
            {
                // A pending consent URL takes precedence over a search retry. Consent is shown
                // again instead of running Initialize, and the search results already gathered are
                // kept.
                if (!string.IsNullOrWhiteSpace(PrinterConsentUrl))
                {
                    ShowInternetConnectionError = false;
                    ShowPrinterConsent = true;
                }
                else if (ShowInternetConnectionError)
                {
                    ShowInternetConnectionError = false;
                    // Initialize starts over: it clears the status text, sets the title bar again
                    // and repeats the network and printer searches.
                    await Initialize();
                }
            }
        }

        /// <summary>
        /// Only three progress states navigate here. All other states return without any page
        /// change.
        /// </summary>
        public async void OnLoadedHandler()
        {
            _logger.LogEnter();

            // The helper is written back into the arguments before either navigation, so the
            // target page receives the same helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            // Re-entry states that were already decided skip the search and go straight to their
            // page.
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.User)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobeUserOnboarding, _oobeArgs);
                });
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.NoNetwFound
                || _oobeSetupHelper.CurrentState == OobeProgressStates.OnlyEthernetFound)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                });
            }
            _logger.LogExit();
        }

        private static bool doneInit = false;
        public async Task Initialize()
        {
            _logger.LogEnter(nameof(OobeInitializeViewModel) + "::" + nameof(Initialize));
            // Start time in ticks. LogTiming uses it to report how long Initialize took on each
            // exit path.
            long start = DateTime.Now.Ticks;
            // Text and the progress flag are reset first. When ExitOobeSetup is set, the page
            // shows no progress at all and only the tracking summary below can run.
            InitializingText = String.Empty;
            WaitingForData = false;

            if (_devSettings.IsCustomFeatureEnabled("ShowScreenNames"))
            {
                ScreenDetails = "Gotham:OobeInit:Initializing OOBE flow";
                ShowScreenDetails = true;
            }

            // Tracking is overridden on when the user has not opted in, so that events of this
            // flow are still recorded.
            if (!AppTracking.Abstractions.TrackerSingleton.GetUserOptIn())
            { // enable the oobe app flow to track events before calling InitialSetup due to hardware reset
                // The override is registered before anything else is tracked, so the app flow and
                // data collection values set next are recorded even without user opt-in.
                AppTracking.Abstractions.TrackerSingleton.RegisterOverride(true);
            }

            // When the helper already has ExitOobeSetup set, every search and navigation is
            // skipped. Execution falls through to the summary report at the end of this method.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
                {
                    // The tracker and the data collector are both labelled "OobeSetup", so events
                    // from this page and the following pages group under one flow.
                    AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow = "OobeSetup";
                }
                DataCollector.Instance.CurrentFlow = "OobeSetup";

                // Progress stays visible from here until one of the navigation paths clears it.
                WaitingForData = true;

                // The title text is null here, and the back controls are hidden. This overrides
                // the title FirstTimeInit set while the search runs.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false, false, false);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
                ShowCancelConfirmation = false;

                // The device watcher is started before any search, so devices that appear during
                // the Wi-Fi and BLE searches are also seen.
                _oobeSetupHelper.StartDeviceWatcher();

                // Launch sources handled here navigate or set flags first. All later steps run
                // only when this returns false.
                bool handled = await HandleLaunchFrom(_oobeArgs);

                if (!handled)
                {
                    if (!String.IsNullOrEmpty(_oobeArgs.ContinueFrom))
                    {
                        // ContinueFrom is shortened before it is appended. For example,
                        // "BackFromUsbHelpPage" becomes "bfUsbHelpPage". Unlike most entries, no
                        // trailing comma is added here.
                        _oobeSetupHelper.CumulativeStateString.Append(_oobeArgs.ContinueFrom.Replace("BackFrom", "bf"));
                    }
                    // This must run before HandleDevicePickedCases, because it turns DevicePicked
                    // or BeaconingDevicePicked in the arguments into the DiscFromPicker or
                    // BeacFromPicker state that method reads.
                    UpdateTitleBasedonCurrentState();

                    // Besides returning the profiles, this sets ConnectedSsid and
                    // MappedEncryptionType on the helper. The log line below and
                    // CheckNetworkConnectivity depend on that.
                    List<INetworkInfo> connectedNetworks = await GetCurrentNetworks();
                    _logger.LogInfo(() => " GetWifiConnectedSSID : local wifi is " + _oobeSetupHelper.ConnectedSsid, true);
                    // Post-OOBE launches skip network and printer searches and go straight to the
                    // OD check or OWS start.
                    if (_oobeSetupHelper.IsPostOobe)
                    {
                        if (_oobeSetupHelper.CurrentDevice == null)
                        {
                            // Without a device already on the helper, the device manager's current
                            // selection is cast to the setup device type and used.
                            _oobeSetupHelper.CurrentDevice = (SmartAppDeviceDataContract)_deviceManager.SelectedItem;
                        }
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            // The helper's OdFlow flag decides whether the post-OOBE launch goes
                            // to the OD check or straight to starting OWS.
                            if (_oobeSetupHelper.OdFlow)
                            {
                                _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                            }
                            else
                            {
                                _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                            }
                        });
                        handled = true;
                        // Exits here, skipping the tracking summary at the end of the method.
                        _logger?.LogTiming("OobeInitializeViewModel::Initialize local done at ", start);
                        _logger.LogExit(nameof(OobeInitializeViewModel) + "::" + nameof(Initialize));
                        return;
                    }
                    else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.SptReconnect.ToString())
                    {
                        if (_oobeSetupHelper.CurrentDevice == null)
                        {
                            _oobeSetupHelper.CurrentDevice = (SmartAppDeviceDataContract)_deviceManager.SelectedItem;
                        }

                        // Without a home SSID, the user must pick a Wi-Fi network and password
                        // first.
                        if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                        }
                        else
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
                        }

                        // Marked handled so the picked-device and connectivity steps are skipped.
                        // The method then continues to the tracking summary.
                        handled = true;
                    }

                    if (!handled)
                    {
                        // Returns true when a picker choice, beacon or discovered device was
                        // handled. It returns false when no picker state applies or DiscFromPicker
                        // has no device.
                        handled = await HandleDevicePickedCases();
                    }

                    if (!handled)
                    {
                        // Without a Wi-Fi adapter, the method returns before the tracking report
                        // below.
                        if (_oobeSetupHelper.WifiAdapter == null)
                        {
                            _logger?.LogTiming("OobeInitializeViewModel::Initialize local done at ", start);
                            _logger.LogExit(nameof(OobeInitializeViewModel) + "::" + nameof(Initialize) + " _oobeSetupHelper.WifiAdapter is null");
                            return;
                        }
                        // Receives the profile list that GetCurrentNetworks returned earlier. An
                        // empty list means no network at all.
                        await CheckNetworkConnectivity(connectedNetworks);
                    }
                }
            }

            // The selection summary is reported only when a device was chosen and the tracker
            // exists.
            if (AppTracking.Abstractions.TrackerSingleton.Instance != null && null != _oobeSetupHelper.CurrentDevice)
            {
                // PrinterBizModel is reported as its enum name. For example, a model not yet
                // checked is sent as "None". The device fields are sent as they are, including
                // null values.
                Dictionary<string, string> p = new Dictionary<string, string>()
                    {
                        {"serial_number", _oobeSetupHelper.CurrentDevice.SerialNumber},
                        {"biz_model", _oobeSetupHelper.PrinterBizModel.ToString()},
                        {"device_uuid", _oobeSetupHelper.CurrentDevice.Uuid},
                        {"product_number", _oobeSetupHelper.CurrentDevice.ProductNumber},
                    };
                // The report is awaited, so Initialize does not finish until it has been
                // submitted.
                await AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ReportGeneratedAsync("cscr",
                    "gotham", "oobedeviceselection_summary",
                    "1.0", p);
            }
            _logger?.LogTiming("OobeInitializeViewModel::Initialize local done at ", start);
            _logger.LogExit(nameof(OobeInitializeViewModel) + "::" + nameof(Initialize));
        }

        /// <summary>
        /// Determine initial page to navigate to based on values from command args at app launch
        /// </summary>
        /// <param name="oobeArgs"></param>
        /// <returns></returns>
        private async Task<bool> HandleLaunchFrom(OobeExtCommandEventArgs oobeArgs)
        {
            // handled is set inside the UI-thread callback in the first branch, so the value
            // returned reflects that callback only after it has run.
            bool handled = false;
            if (_oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLaunch.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingTile.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingPerson.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingToast.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingProtocol.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLogout.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignin.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkSignup.ToString() ||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkFax.ToString()||
                    _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkShortcuts.ToString())
            {
                // The User state set here makes OnLoadedHandler send a later re-entry straight to
                // the onboarding page.
                _oobeSetupHelper.CurrentState = OobeProgressStates.User;
                _oobeSetupHelper.userOnboardingType = _oobeArgs.onBoardingType;
                // AlpacaGuid is stored for FormatDeviceHelpUserAgent, which uses it as the app
                // instance id in the help lookup.
                _oobeSetupHelper.AlpacaGuid = _oobeArgs.AlpacaId;
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobeUserOnboarding, _oobeArgs);
                    handled = true;
                });
            }
            else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.PrintAnywhereLegacy.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.PrinterSettings.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.USBToWifiBanner.ToString() ||
                _oobeArgs.LaunchFrom == OobeLaunchFrom.PoobeCec.ToString())
            {
                // Post-OOBE sources only set this flag and return false. Initialize then fetches
                // networks and takes its IsPostOobe branch to the OD check or OWS start.
                _oobeSetupHelper.IsPostOobe = true;
            }
            else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.NoNetworkFlow.ToString())
            {
                WaitingForData = false;
                // NoNetwFound is the same state OnLoadedHandler checks, so a re-entry also lands
                // on the setup choice page. This navigation is not wrapped in ExecuteOnUiThread.
                _oobeSetupHelper.CurrentState = OobeProgressStates.NoNetwFound;
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                handled = true;
            }
            else if (_oobeArgs.LaunchFrom == OobeLaunchFrom.NoWifiBluetoothFlow.ToString())
            {
                WaitingForData = false;
                // OnlyEthernetFound is set the same way for launches that start without Wi-Fi or
                // Bluetooth, and also leads to setup choice.
                _oobeSetupHelper.CurrentState = OobeProgressStates.OnlyEthernetFound;
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                handled = true;
            }

            // Any other source, including null, returns false, and Initialize goes on with its own
            // search.
            return handled;
        }

        public async Task DoneHandler()
        {
            // The consent URL is cleared first, so a later RetryHandler call cannot reopen the
            // consent dialog after the user has finished.
            PrinterConsentUrl = null;
            ShowPrinterConsent = false;
            ShowSmbPrinterModal = false;

            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                WaitingForData = false;
                _oobeSetupHelper.GoHome(_oobeArgs);
            });
        }

        /// <summary>
        /// Called from the USB path's consent callbacks. Both outcomes leave a dialog flag set, and
        /// that flag stops the caller from navigating.
        /// </summary>
        public void SetPrinterConsentUrl(string consentUrl)
        {
            _logger?.LogEnter("CdmTelemetry:");

            // A blank URL changes nothing. A non-blank one is kept so RetryHandler can show
            // consent once internet returns.
            if (!string.IsNullOrWhiteSpace(consentUrl))
            {
                PrinterConsentUrl = consentUrl;

                if (_oobeSetupHelper.ConnectionHelper.IsInternetAvailable())
                {
                    ShowPrinterConsent = true;
                }
                else
                {
                    ShowInternetConnectionError = true;
                    // The modal event is sent only in the offline case. Showing the consent dialog
                    // sends no event here.
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed,
                        "InternetConnectionError", "CdmTelemetry-v01");
                }
            }

            _logger?.LogExit(() => 
                $"CdmTelemetry: ShowPrinterConsent={ShowPrinterConsent}, ShowInternetConnectionError={ShowInternetConnectionError}");
        }

        /// <summary>
        /// The callback URI is only logged. Its content does not change which path is taken.
        /// </summary>
        public async Task HandlePrinterConsentCallback(Uri uri)
        {
            _logger?.LogEnter(() => $"CdmTelemetry: uri: {uri}");

            // The URL is cleared before navigating so RetryHandler cannot reopen the consent
            // dialog afterwards.
            PrinterConsentUrl = null;
            ShowPrinterConsent = false;
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "SmbPrinterConsent", 
                "CdmTelemetry-v01","/", null, "AcceptAll");
            // CDM telemetry starts for the helper's current device once consent has been accepted.
            DataCollector.Instance.InitCdmTelemetry(_oobeSetupHelper.CurrentDevice);

           
            // When the helper asks to exit after a manual install, the flow is marked cancelled
            // with OWS skipped and goes to the OWS done page without the UI-thread wrapper.
            // Otherwise it goes home on the UI thread.
            if (_oobeSetupHelper.ManualInstallThenExit)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.Cancel;
                _oobeSetupHelper.OwsSkipped = true;
                _oobeSetupHelper.GoToPage(PageId.OobeOwsDone, _oobeArgs);
            }
            else
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    _oobeSetupHelper.GoHome(_oobeArgs);
                });
            }

            _logger?.LogExit("CdmTelemetry:");
        }

        /// <summary>
        /// Chooses between the no-network page, beacon search on the home Wi-Fi, Wi-Fi Direct and
        /// BLE checks, and network discovery. The choice depends on the profile list, ConnectedSsid
        /// and the picker state, and every branch that returns early has already navigated.
        /// </summary>
        private async Task CheckNetworkConnectivity(List<Jarvis.Definitions.INetworkInfo> connectedNetworks)
        {
            _logger.LogEnter(nameof(CheckNetworkConnectivity));
            long start = DateTime.Now.Ticks;
            // Only an empty list counts as no network. A null list from GetConnectedProfiles does
            // not stop the flow here.
            if (connectedNetworks?.Count.Equals(0) == true)
            {
                _logger.LogInfo("no network");
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobeNoNetwork, _oobeArgs);
                });
                _logger?.LogTiming("CheckNetworkConnectivity 1 local done at ", start);
                return;
            }
            // This starts as null on every call. HandleNotFromDevicePicker therefore takes its
            // snapshot of the old list from the helper's WifiNetworksList rather than from this
            // variable.
            var saveOldBeaconingPrinters = null as List<SmartAppDeviceDataContract>;
            List<SmartAppDeviceDataContract> wfdPrinters = null;
            // Both lists start empty. If a callback is never invoked, CheckWifiDirectAndBle sees
            // an empty list rather than null.
            List<SmartAppDeviceDataContract> beaconingPrinters = new List<SmartAppDeviceDataContract>();
            List<SmartAppDeviceDataContract> wifiDirectPrinters = new List<SmartAppDeviceDataContract>();

            if (ShowScreenDetails)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ScreenDetails = "Gotham:OobeInit:Find wifiDirect printers";
                });
            }

            // The two callbacks fill beaconingPrinters and wifiDirectPrinters as a side effect.
            // They are read later by CheckWifiDirectAndBle, so this call must come before those
            // branches.
            wfdPrinters = await _oobeSetupHelper.SetupUtils.FindWifiDirectPrinters(
                // onBeaconingPrintersFound
                (value) => { beaconingPrinters = value; },
                // onWifiDirectPrintersFound
                (value) => { wifiDirectPrinters = value; },
                _oobeArgs.IsAppSmb
            );
            _logger.LogInfo(() => "FindWifiDirectPrinters : count is " + wfdPrinters?.Count, true);

            // A non-empty ConnectedSsid means GetCurrentNetworks found a non-beacon Wi-Fi network.
            // That in turn means the PC is on Wi-Fi rather than only on Ethernet.
            if (!String.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
            {
                // When the launch came from the device picker, the home-network beacon search is
                // skipped and only the Wi-Fi Direct and BLE results are used.
                if (!_oobeSetupHelper.StartingFromDevicePicker(_oobeArgs.LaunchFrom))
                {
                    // Runs the beacon search on the connected SSID. All navigation for this path,
                    // including the turn-on page and discovery, happens inside the call.
                    wfdPrinters = await HandleNotFromDevicePicker(saveOldBeaconingPrinters);
                    saveOldBeaconingPrinters = wfdPrinters;
                }
                else
                {
                    // The status text changes before the BLE search, which can take a while.
                    InitializingText = _resourceInstance.GetString("SearchForPrinters/Text");

                    if (!(await CheckWifiDirectAndBle(beaconingPrinters, wifiDirectPrinters)))
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                        });
                        _logger?.LogTiming("CheckNetworkConnectivity 2 local done at ", start);
                        return;
                    }
                }
            }
            else
            {
                // A device picked from the picker keeps its DiscFromPicker state. Every other
                // state is replaced by OnlyEthernetFound.
                if (_oobeSetupHelper.CurrentState != OobeProgressStates.DiscFromPicker)
                {
                    // Without a connected SSID, finding any Wi-Fi Direct printer is taken as
                    // evidence that the PC has a Wi-Fi adapter. Both branches still set
                    // OnlyEthernetFound.
                    if (wfdPrinters?.Count > 0)
                    {
                        _oobeSetupHelper.PcHasWifiAdapter = true;
                        _logger.LogInfo("PC likely to have wifi adapter");
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OnlyEthernetFound;
                        _oobeSetupHelper.CumulativeStateString.Append("WifAdapter" + ",");
                    }
                    else
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OnlyEthernetFound;
                        _oobeSetupHelper.CumulativeStateString.Append("NoWifAdapter" + ",");
                    }
                }
                // After the block above, this test fails only when the state is DiscFromPicker. A
                // picked device therefore goes straight to network discovery.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.OnlyEthernetFound)
                {
                    _logger.LogInfo("only ethernet");
                    if (!(await CheckWifiDirectAndBle(beaconingPrinters, wifiDirectPrinters)))
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                        });
                        _logger?.LogTiming("CheckNetworkConnectivity 3 local done at ", start);
                        return;
                    }
                }
                else
                {
                    // Reached only in the DiscFromPicker state with no connected SSID. Discovery
                    // then decides between the selection and found pages.
                    await FindDiscoveredPrinters();
                }
            }
            // Reached after the home-network search, after a successful Wi-Fi Direct or BLE
            // hand-off, or after discovery. Each of these has already navigated.
            _logger?.LogTiming("CheckNetworkConnectivity 4 local done at ", start);
            _logger.LogExit();
        }

        /// <summary>
        /// Returns the full profile list, Ethernet and beacon networks included. When no profile
        /// qualifies, ConnectedSsid and MappedEncryptionType keep their previous values.
        /// </summary>
        private async Task<List<INetworkInfo>> GetCurrentNetworks()
        {
            List<INetworkInfo> connectedNetworks = await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();
            if (connectedNetworks != null && connectedNetworks.Count > 0)
            {
                _logger.LogInfo(() => "GetConnectedProfiles : returned " + connectedNetworks.Count, true);
                foreach (var network in connectedNetworks)
                {
                    // Beacon networks are skipped so that a printer's setup network is never
                    // recorded as the user's home SSID. Only the first matching Wi-Fi profile is
                    // used.
                    if (network.IsWifi && !Jarvis.SysUtils.HPSystemUtilities_Base.IsBeaconNetwork(network.Ssid))
                    {
                        _oobeSetupHelper.ConnectedSsid = network.Ssid;
                        // The encryption type is taken from the same profile as the SSID, so later
                        // Wi-Fi pages pair the right security with the network.
                        _oobeSetupHelper.MappedEncryptionType = network.EncryptionType;
                        break;
                    }
                };
            }
            return connectedNetworks;
        }
        
        private async Task<bool> HandleDevicePickedCases()
        {
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.BeacFromPicker)
            {
                // A beacon printer picked in the picker becomes a one-item list and the helper's
                // WifiNetworksList. Passing null as the old list means the comparison with a
                // previous search is skipped.
                List<SmartAppDeviceDataContract> currentList = new List<SmartAppDeviceDataContract>();
                currentList.Add(_oobeSetupHelper.PrinterInfo);
                _oobeSetupHelper.WifiNetworksList = currentList;
                await HandleBeaconingList(currentList, null);
                return true;
            }
            else if (_oobeSetupHelper.CurrentState == OobeProgressStates.DiscFromPicker)
            {
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    // The CDM check runs before the path is chosen, so both the network and the
                    // USB handlers see its result on the helper.
                    await _oobeSetupHelper.CheckIfCdmPrinter();
                    // A network-connected device with an empty IP goes home. A device that is not
                    // network-connected goes down the USB path.
                    if (_oobeSetupHelper.CurrentDevice.IsNetworkConnected && !string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.IpAddress))
                    {
                        await HandleDiscoveredFromPickerNetworkDevice();
                    }
                    else if (!_oobeSetupHelper.CurrentDevice.IsNetworkConnected)
                    {
                        await HandleDiscoveredFromPickerUSBDevice();
                    }
                    else
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                    }
                    return true;
                }
                else
                {
                    // Returns false, so Initialize goes on to the Wi-Fi adapter check and the
                    // network search as if nothing had been picked.
                    _logger.LogError("DiscFromPicker but no printer", true);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private async Task<List<SmartAppDeviceDataContract>> HandleNotFromDevicePicker(List<SmartAppDeviceDataContract> saveOldBeaconingPrinters)
        {
            _logger.LogEnter();
            // The counter persists on the helper across re-entries into this page. The first empty
            // search shows the turn-printer-on page, and later empty searches fall back to network
            // discovery.
            _oobeSetupHelper.BeaconingSearchDone++;
            // The `true ==` comparison turns a null result from the optional DeveloperSettings
            // call into false. SMB printers are included only for SMB apps or when SeahawkMode is
            // on.
            bool includeSmb = _oobeArgs.IsAppSmb || true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode");
            if (_oobeSetupHelper.WifiNetworksList?.Count > 0)
            {
                // Snapshot of the previous search result, taken before it is overwritten below.
                // HandleBeaconingList uses it to pick out printers that appeared since then.
                saveOldBeaconingPrinters = _oobeSetupHelper.WifiNetworksList;
            }
            // The new search replaces WifiNetworksList. includeSmb is passed for both SMB options
            // the search takes.
            _oobeSetupHelper.WifiNetworksList = await _oobeSetupHelper.SetupUtils.FindBeaconingPrinters(_oobeSetupHelper.ConnectedSsid, includeSmb, includeSmb);
            try
            {
                // The BLE search receives the list just found. A platform without BLE throws
                // NotSupportedException, which is only logged, and the Wi-Fi results are used
                // alone.
                await _oobeSetupHelper.SetupUtils.FindBeaconingBlePrinters(_oobeSetupHelper.WifiNetworksList,
                    includeSmb, includeSmb);
            }
            catch (NotSupportedException ex)
            {
                _logger?.LogException("BLE not supported", ex);
            }
            // A null result from FindBeaconingPrinters skips both branches' navigation checks and
            // goes to HandleBeaconingList with a null list.
            if (_oobeSetupHelper.WifiNetworksList != null && _oobeSetupHelper.WifiNetworksList.Count <= 0)
            {
                _logger?.LogInfo(() => $"call time # {_oobeSetupHelper.BeaconingSearchDone} : 0 beaconing printers found", true);
                // The counter was incremented above, so the value is 1 only on the first search
                // since the helper was created. For example, a second empty search on re-entry
                // goes to discovery instead.
                if (_oobeSetupHelper.BeaconingSearchDone == 1)
                {
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.GoToPage(PageId.OobeTurnPrinterOn, _oobeArgs);
                    });
                }
                else
                {
                    await FindDiscoveredPrinters();
                }
            }
            else
            {
                await HandleBeaconingList(_oobeSetupHelper.WifiNetworksList, saveOldBeaconingPrinters);
            }
            _logger.LogExit();
            // Returns the previous list, not the new search result. CheckNetworkConnectivity
            // stores it as saveOldBeaconingPrinters.
            return saveOldBeaconingPrinters;
        }

        /// <summary>
        /// Returns true only after passing a list to HandleBeaconingList or
        /// HandleWifiDirectPrinters, and both of those navigate. On false, the callers show the
        /// setup choice page themselves.
        /// </summary>
        private async Task<bool> CheckWifiDirectAndBle(List<SmartAppDeviceDataContract> beaconingPrinters, List<SmartAppDeviceDataContract> wifiDirectPrinters)
        {
            _logger.LogEnter(() => $"beaconing count: {beaconingPrinters?.Count} wifiDirect count: {wifiDirectPrinters?.Count}");
            bool success = false;
            if (ShowScreenDetails)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ScreenDetails = "Gotham:OobeInit:CheckWifiDirectAndBle";
                });
            }

            InitializingText = _resourceInstance.GetString("SearchForPrinters/Text");
            // When a device is already selected, nothing is searched and false is returned. The
            // caller then shows the setup choice page.
            if (_oobeSetupHelper.CurrentDevice == null)
            {
                // For example, with beaconingPrinters null and wifiDirectPrinters empty,
                // noWifiDirectPrinters becomes true and BLE runs. If BLE finds nothing, BleFail is
                // recorded and false is returned.
                int? beaconingCount = beaconingPrinters?.Count();
                int? directPrinters = wifiDirectPrinters?.Count();
                bool noWifiDirectPrinters = false;
                // Comparisons on a null int? are false, so a null list counts as having no Wi-Fi
                // Direct printers and as having no beaconing printers.
                if (directPrinters > 0)
                {
                    _logger.LogInfo("wifiDirectPrinters found");
                }
                else
                {
                    // no wifi adapter
                    _logger.LogInfo("no wifi adapter or no wifiDirectPrinters found");
                    noWifiDirectPrinters = true;
                }
                // BLE search runs when there are no Wi-Fi Direct printers at all, or when beacons
                // were already seen over Wi-Fi Direct.
                if (noWifiDirectPrinters || beaconingCount > 0)
                {
                    bool doneFindingBle = false;
                    bool includeSmb = _oobeArgs.IsAppSmb || true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode");

                    try
                    {
                        // The extra true argument is passed only on this path, not in
                        // HandleNotFromDevicePicker's BLE call. A true return means the BLE search
                        // finished and is recorded as BleBeac.
                        doneFindingBle = await _oobeSetupHelper.SetupUtils.FindBeaconingBlePrinters(beaconingPrinters, includeSmb, includeSmb, true);
                        if (doneFindingBle)
                        {
                            _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.BleBeac.ToString() + ",");
                        }
                    }
                    catch (NotSupportedException ex)
                    {
                        _logger?.LogException("BLE not supported", ex);
                    }

                    if (doneFindingBle || beaconingPrinters?.Count > 0)
                    {
                        // WfdBeac is recorded when the beacons came from the Wi-Fi Direct callback
                        // rather than BLE and the PC was not flagged as having a Wi-Fi adapter.
                        if (!doneFindingBle && !_oobeSetupHelper.PcHasWifiAdapter)
                        {
                            _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.WfdBeac.ToString() + ",");
                        }
                        // Passing null as the old list sends HandleBeaconingList through its
                        // FindBeaconsFromList filter unless the state is BeacPrnNotListed.
                        await HandleBeaconingList(beaconingPrinters, null);
                        success = true;
                    }
                    else
                    {
                        _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.BleFail.ToString() + ",");
                    }
                }

                // Wi-Fi Direct printers are a fallback, used only when no beaconing printer was
                // handled.
                if (!success)
                {
                    if (directPrinters > 0)
                    {
                        await HandleWifiDirectPrinters(wifiDirectPrinters);
                        success = true;
                    }
                }
            }
            _logger.LogExit();
            return success;
        }

        /// <summary>
        /// The guard skips StartupDeviceHelp for a null or empty list. In that case the method
        /// returns without navigating.
        /// </summary>
        private async Task HandleWifiDirectPrinters(List<SmartAppDeviceDataContract> wifiDirectPrinters)
        {
            _logger.LogEnter(() => $"count: {wifiDirectPrinters?.Count}");
            if (wifiDirectPrinters != null && wifiDirectPrinters.Count > 0)
            {
                await StartupDeviceHelp(wifiDirectPrinters);
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Sets CurrentState and InitializingText from the picked devices and earlier searches. It
        /// does not touch the title bar. A picked device wins over a picked beacon, and both win
        /// over repeat searches.
        /// </summary>
        private void UpdateTitleBasedonCurrentState()
        {
            if (_oobeArgs.DevicePicked != null)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.DiscFromPicker;
                // CurrentDevice becomes the picked device, so HandleDevicePickedCases and the
                // network and USB handlers work on it.
                _oobeSetupHelper.CurrentDevice = _oobeArgs.DevicePicked;
                _oobeSetupHelper.IsDevicePicked = true;
                // Counts one extra entry because the Ethernet-to-Wi-Fi change UI is shown an
                // additional time.
                _oobeSetupHelper.NumberOfOobeFlowEntries = _oobeArgs.DevicePicked.OobeFlowEntries + 1; // add 1 since UI to change ethernet to wifi will show an extra time
                _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            }
            else if (_oobeArgs.BeaconingDevicePicked != null)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.BeacFromPicker;
                _oobeSetupHelper.PrinterInfo = _oobeArgs.BeaconingDevicePicked;
                _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            }
            else if (_oobeSetupHelper.BeaconingSearchDone > 0)
            {
                // These two states are kept on repeat searches because HandleBeaconingList and
                // later pages read them.
                if (_oobeSetupHelper.CurrentState != OobeProgressStates.BeacPrnNotListed &&
                    _oobeSetupHelper.CurrentState != OobeProgressStates.DiscNoOnline)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.Init2;
                }
                InitializingText = _resourceInstance.GetString("SearchForPrinters/Text");
            }
            else
            {
                // OnlyEthernetFound and NoNetwFound are reassigned to themselves, so both survive
                // re-entry. Every other state is reset to Init1.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.OnlyEthernetFound)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.OnlyEthernetFound;
                    InitializingText = _resourceInstance.GetString("SearchForPrinters/Text");
                }
                else if (_oobeSetupHelper.CurrentState == OobeProgressStates.NoNetwFound)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.NoNetwFound;
                }
                else
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.Init1;
                }
            }
        }

        /// <summary>
        /// For BeacPrnNotListed, it keeps only printers missing from the previous search. In other
        /// states, it filters the list through FindBeaconsFromList. With no printer left it falls
        /// back to discovery, one printer goes to the found page and several go to the selection
        /// page.
        /// </summary>
        private async Task HandleBeaconingList(List<SmartAppDeviceDataContract> currentList, List<SmartAppDeviceDataContract> oldBeaconingPrinters)
        {
            _logger.LogEnter(() =>
                $"HandleBeaconingList [{_oobeSetupHelper.CurrentState}]: currentList has {currentList?.Count} items and old one has {oldBeaconingPrinters?.Count}");
            List<SmartAppDeviceDataContract> newList = new List<SmartAppDeviceDataContract>();
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.BeacPrnNotListed)
            {
                if (oldBeaconingPrinters != null && currentList != null && currentList.Count > 0)
                {
                    // Here "new" means entries of WifiNetworksList that were not in the previous
                    // search. Contains uses the element type's equality, so with reference
                    // equality every freshly found object counts as new.
                    newList.AddRange(_oobeSetupHelper.WifiNetworksList.Where(printer => !oldBeaconingPrinters.Contains(printer)));
                }
                else if (oldBeaconingPrinters == null || oldBeaconingPrinters.Count <= 0)
                {
                    newList.AddRange(_oobeSetupHelper.WifiNetworksList);
                }
            }
            else
            {
                List<SmartAppDeviceDataContract> wifiDirectPrinters = null;
                List<SmartAppDeviceDataContract> newCurrentList = FindBeaconsFromList(currentList,
                    // Beacons that had been seen, but have transitioned to powered off state
                    (expiredBeaconPrintersList) => { wifiDirectPrinters = expiredBeaconPrintersList; }
                );
                // Beaconing printers take priority over expired ones. Expired beacons are handled
                // only when no beaconing printer remains after filtering.
                if (newCurrentList?.Count > 0)
                {
                    // Only the filtered beaconing printers are stored back, so the selection page
                    // shows that filtered list.
                    _oobeSetupHelper.WifiNetworksList = newCurrentList;
                    newList = newCurrentList;
                }
                else
                {
                    if (wifiDirectPrinters?.Count > 0)
                    {
                        // Expired beacons lead to the device help lookup. It navigates to the
                        // reset or setup choice page, or raises the internet error.
                        await HandleWifiDirectPrinters(wifiDirectPrinters);
                        // Returns early because StartupDeviceHelp has already navigated, or has
                        // raised the internet error.
                        return;
                    }
                }
            }
            _logger.LogInfo("newList contains " + newList.Count);
            if (newList.Count <= 0)
            {
                _logger.LogError("going to FindDiscoveredPrinters");
                await FindDiscoveredPrinters();
            }
            else if (newList.Count == 1)
            {
                // Takes everything after the first 12 characters of the beacon SSID as the display
                // name. When there is no Wi-Fi SSID of at least 12 characters, as for a printer
                // found only over Bluetooth, the printer's display name is used.
                var beaconSsid = newList[0].Discovery?.WiFi?.Ssid;
                // An SSID of exactly 12 characters gives an empty name, which then becomes "IXVEVO
                // " with a trailing space through the prefix rule below.
                string beaconName = (beaconSsid != null && beaconSsid.Length >= 12) ? beaconSsid.Substring(12) : (newList[0].DisplayName ?? beaconSsid ?? string.Empty);
                _oobeSetupHelper.NetworkPrinterDisplayName = beaconName;
                // Adds the "IXVEVO " prefix only when the name starts with neither of the two
                // given prefixes. For example, a name "XYZ 123" becomes "IXVEVO XYZ 123", while
                // "IXVEVO XYZ" stays as it is.
                if (!beaconName.StartsWith("IXVEVO ", StringComparison.Ordinal) &&
                    !beaconName.StartsWith("Velvito", StringComparison.Ordinal))
                {
                    _oobeSetupHelper.NetworkPrinterDisplayName = "IXVEVO " + beaconName;
                }

                // PrinterInfo holds the chosen beacon record that the found page works with.
                _oobeSetupHelper.PrinterInfo = newList[0];
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobePrinterFound, _oobeArgs);
                });
            }
            else
            {
                // Two or more printers always go to the selection page. NetworkPrinterDisplayName
                // is not updated on this path.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeSetupHelper.GoToPage(PageId.OobeSelectBeaconingPrinter, _oobeArgs);
                });
            }
            _logger.LogExit();
        }

        private async Task FindDiscoveredPrinters()
        {
            _logger.LogEnter(nameof(FindDiscoveredPrinters));
            // The helper's list is cleared before the search, so the selection page never shows
            // printers from an earlier discovery.
            _oobeSetupHelper.DiscoveredPrinters.Clear();
            if (_deviceList == null)
            {
                _deviceList = new List<SmartAppDeviceDataContract>();
            }
            else
            {
                _deviceList.Clear();
            }

            // The first argument is null, and IsAppSmb decides whether SMB printers are included
            // in the discovery.
            _deviceList.AddRange(await _oobeSetupHelper.SetupUtils.DiscoverPrinters(null, _oobeArgs.IsAppSmb));

            if (_deviceList.Count <= 0)
            {
                _logger.LogInfo("FindDiscoveredPrinters _deviceList.Count = 0", true);
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                });
            }
            else
            {
                _oobeSetupHelper.DiscoveredPrinters.AddRange(_deviceList);
                _logger.LogInfo(() => "FindDiscoveredPrinters _deviceList.Count = " + _oobeSetupHelper.DiscoveredPrinters.Count, true);

                bool showSelect = false;
                // A single discovered printer skips the selection page only if its connection
                // check succeeds. Zero printers are handled above, and two or more always show the
                // list.
                if (_oobeSetupHelper.DiscoveredPrinters.Count == 1)
                {
                    // VerifyConnection writes the online result into the printer's discovery
                    // record. A printer that fails the check is offered on the selection page
                    // instead.
                    if (!await VerifyConnection(_oobeSetupHelper.DiscoveredPrinters[0]))
                    {
                        showSelect = true;
                    }
                }
                else
                {
                    showSelect = true;
                }
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                if (showSelect)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.GoToPage(PageId.OobeSelectDiscoveredPrinter, _oobeArgs);
                    });
                }
                else
                {
                    // The single printer was verified online above. A network-connected printer
                    // with a blank IP matches neither branch and keeps its earlier connection
                    // settings.
                    SmartAppDeviceDataContract printer = _oobeSetupHelper.DiscoveredPrinters[0];
                    if (printer.IsNetworkConnected && !string.IsNullOrWhiteSpace(printer.IpAddress))
                    {
                        // The Ethernet check decides the connection type. On Ethernet,
                        // ConnectedSsid is cleared so later pages do not treat the PC's Wi-Fi as
                        // the printer's network.
                        if (await _oobeSetupHelper.CheckIfPrinterIsOnEthernet(printer))
                        {
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                            _oobeSetupHelper.ConnectedSsid = String.Empty;
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedEthernet;
                        }
                        else
                        {
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedWifi;
                        }
                    }
                    else if (!printer.IsNetworkConnected)
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                        // Not being on the network and not being USB-connected is recorded as
                        // NotWinUsb.
                        _oobeSetupHelper.PrinterConnection = !printer.IsUsbConnected ? PrinterConnectionType.NotWinUsb : PrinterConnectionType.AlreadyConnectedUsb;
                    }
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        WaitingForData = false;
                        _oobeSetupHelper.GoToPage(PageId.OobeDiscoveredPrinterFound, _oobeArgs);
                    });
                }
            }
            _logger.LogExit(nameof(FindDiscoveredPrinters));
        }

        /// <summary>
        /// Splits currentList into beaconing printers and expired beacons by Wi-Fi mode and IP,
        /// dropping duplicates. It returns the beaconing printers, or null if there are none, and
        /// passes the expired ones to setExpBeaconPrintersList.
        /// </summary>
        private List<SmartAppDeviceDataContract> FindBeaconsFromList(List<SmartAppDeviceDataContract> currentList,
                Action<List<SmartAppDeviceDataContract>> setExpBeaconPrintersList)
        {
            _logger.LogEnter(() => $"HandleBeaconingList [{_oobeSetupHelper.CurrentState}]: currentList has {currentList?.Count} items ");
            List<SmartAppDeviceDataContract> newList = new List<SmartAppDeviceDataContract>();
            List<SmartAppDeviceDataContract> beaconingPrinters = new List<SmartAppDeviceDataContract>();
            List<SmartAppDeviceDataContract> wifiDirectPrinters = new List<SmartAppDeviceDataContract>();
            if (currentList?.Count > 0)
            {
                bool includeSmb = _oobeArgs.IsAppSmb || true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode");

                foreach (SmartAppDeviceDataContract printer in currentList)
                {
                    // A printer counts as beaconing when its Wi-Fi mode matches the app type:
                    // WiFi_connect for non-SMB, and Wifidirect_connect for SMB or SeahawkMode.
                    // Every other printer goes to the expired-beacon branch.
                    if (!includeSmb && printer.Discovery?.WiFi?.Mode == WirelessMode.WiFi_connect
                        || includeSmb && printer.Discovery?.WiFi?.Mode == WirelessMode.Wifidirect_connect)
                    {
                        // The duplicate test is a case-insensitive substring match on Uuid, not
                        // equality. A Uuid that contains another printer's Uuid is treated as the
                        // same printer. A null Uuid on either side throws.
                        var prn = beaconingPrinters?.Select(d => d)
                                .Where(d => d.Uuid.Contains(printer.Uuid, StringComparison.InvariantCultureIgnoreCase))
                                .FirstOrDefault();
                        // For example, with "ABCD1234" already kept, a later printer with Uuid
                        // "cd12" counts as a duplicate and is dropped. In the opposite order, both
                        // would be kept.
                        if (!string.IsNullOrEmpty(prn?.Uuid))
                        {
                            _logger.LogInfo(Jarvis.Logger.LogLevel.Verbose, "remove dup found:" + prn.Uuid + " ");
                        }
                        else
                        {
                            beaconingPrinters.Add(printer);
                            _logger.LogInfo(Jarvis.Logger.LogLevel.Verbose, "add:" + printer?.Uuid + " ssid:" + printer?.Discovery?.WiFi?.Ssid);
                        }
                    }
                    else
                    {
                        var prn = wifiDirectPrinters?.Select(d => d)
                                .Where(d => d.Uuid.Contains(printer.Uuid, StringComparison.InvariantCultureIgnoreCase))
                                .FirstOrDefault();
                        if (!string.IsNullOrEmpty(prn?.Uuid))
                        {
                            _logger.LogInfo(Jarvis.Logger.LogLevel.Verbose, "remove expired dup found:" + prn.Uuid + " ");
                        }
                        else
                        {
                            _logger.LogInfo(Jarvis.Logger.LogLevel.Verbose, "new:" + printer.Uuid + " ssid:" + printer.Discovery?.WiFi?.Ssid + " ip:" + printer.IpAddress);

                            // Only non-duplicates whose IP address the setup utils reject as
                            // invalid are collected as expired beacons. Printers that have a valid
                            // IP are dropped from both lists.
                            if (_oobeSetupHelper.SetupUtils.IsInvalidIpAddress(printer.IpAddress))
                            {
                                wifiDirectPrinters.Add(printer);
                            }
                        }
                    }
                }
                if (beaconingPrinters.Count > 0)
                {
                    _logger.LogInfo($"beaconing printers found:{beaconingPrinters.Count} Needs to be added to _oobeSetupHelper.WifiNetworksList by caller");
                    newList = beaconingPrinters;
                }
                else
                {
                    // This returns null rather than an empty list when no beaconing printer is
                    // found. Callers check with ?.Count for that reason.
                    newList = null;
                }
                _logger.LogInfo($"expired beacon printers found:{wifiDirectPrinters.Count} ");
                // The callback is invoked only when currentList is non-empty. For a null or empty
                // list, the caller's captured variable keeps its earlier value.
                setExpBeaconPrintersList(wifiDirectPrinters);  // notify caller of expired beacons.
            }
            _logger.LogExit($"return beaconing printers found:{newList?.Count}");
            return newList;
        }

        private async Task<bool> VerifyConnection(SmartAppDeviceDataContract discoveredPrinter)
        {
            // Writes the online flag into the network or USB section of the discovery record,
            // depending on how the printer is connected, then reads the combined IsOnline value
            // back.
            if (discoveredPrinter.IsNetworkConnected)
            {
                // This assumes that Discovery and its Network or Usb section are present on the
                // record. Only the section for the current connection kind is updated.
                discoveredPrinter.Discovery.Network.IsOnline = await DeviceDataContractExtensions.VerifyNetworkConnection(_oobeSetupHelper.ConnectionHelper, discoveredPrinter);
            }
            else
            {
                discoveredPrinter.Discovery.Usb.IsOnline = await DeviceDataContractExtensions.VerifyUsbConnection(_oobeSetupHelper.ConnectionHelper, discoveredPrinter);
            }
            return discoveredPrinter.IsOnline;
        }

        private async Task HandleDiscoveredFromPickerNetworkDevice()
        {
            _logger?.LogEnter(() => $"OOBE HandleDiscoveredFromPickerNetworkDevice devicePickerDevice = {_oobeSetupHelper.CurrentDevice?.DisplayName}" +
                $" connectionType={_oobeSetupHelper.ConnectionTypeSelected}", true);

            // With ExitOobeSetup set, nothing is done here except the exit log.
            // HandleDevicePickedCases still reports the device as handled.
            if (!_oobeSetupHelper.ExitOobeSetup && _oobeSetupHelper.CurrentDevice != null)
            {
                // The IP address and the discovery record are copied to the helper before the
                // online test, so they are set even when the device ends in the no-internet state.
                _oobeSetupHelper.PrinterIpAddress = _oobeSetupHelper.CurrentDevice.IpAddress;
                _oobeSetupHelper.DiscoveredPrinterInfo = _oobeSetupHelper.CurrentDevice;

                // Only an online, network-connected device with an IP reaches the Ethernet/Wi-Fi
                // checks. Any other device ends in the no-internet state on the home page.
                if (_oobeSetupHelper.CurrentDevice.IsOnline && 
                    _oobeSetupHelper.CurrentDevice.IsNetworkConnected && 
                    !string.IsNullOrWhiteSpace(_oobeSetupHelper.PrinterIpAddress))
                {
                    if (await _oobeSetupHelper.CheckIfPrinterIsOnEthernet(_oobeSetupHelper.CurrentDevice))
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                        _oobeSetupHelper.ConnectedSsid = String.Empty;
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedEthernet;
                    }
                    else
                    {
                        _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                        _oobeSetupHelper.PrinterConnection = PrinterConnectionType.AlreadyConnectedWifi;
                    }

                    // Runs after the connection type is set, so the association check and the
                    // saved device see the Ethernet or Wi-Fi choice.
                    await _oobeSetupHelper.CheckAssociatednessSaveDevice();

                    // Office mode marks setup complete and returns without checking internet
                    // access.
                    if (_devSettings.IsOfficeModeOn)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.OwsCmplt;
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        });
                        return;
                    }
                    else
                    {
                        int retries = 2;
                        const int internetDelayMsec = 1000;
                        bool okInternet = false;
                        // The pre-decrement means that with retries = 2 the loop body runs only
                        // once. So internet availability is checked a single time, followed by one
                        // 1000 ms wait if it fails, before giving up.
                        while (!okInternet && --retries > 0)
                        {
                            okInternet = _oobeSetupHelper.ConnectionHelper.IsInternetAvailable();
                            if (!okInternet)
                            {
                                await Task.Delay(internetDelayMsec);
                            }
                        }

                        if (!okInternet)
                        {
                            _logger?.LogInfo("No Internet (we are on Wifi) cannot go to OWS", true);
                            // CheckSmbOwsOptions returns whether it changed the page, and it
                            // reports through the callback whether the SMB modal is showing.
                            bool pageChanged = await _oobeSetupHelper.CheckSmbOwsOptions(
                            _oobeArgs, (showSmb) =>
                                {
                                    ShowSmbPrinterModal = showSmb;
                                });
                            // Goes home only when neither the SMB modal nor a page change took
                            // over the flow.
                            if (!ShowSmbPrinterModal && !pageChanged)
                            {
                                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailNoInternet;
                                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                    HelperObject = _oobeSetupHelper;
                                    _oobeSetupHelper.GoHome(_oobeArgs);
                                });
                                return;
                            }
                        }
                        else
                        {
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            // SMB apps and SeahawkMode go to the page NextSeahawkPage picks for
                            // this page with no sub-id, and only while setup has not been exited.
                            if (_oobeArgs.IsAppSmb || true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode"))
                            {
                                if (!_oobeSetupHelper.ExitOobeSetup && _oobeSetupHelper.CurrentDevice != null)
                                {
                                    _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None),
                                        _oobeArgs);
                                }
                            }
                            else
                            {
                                // For other apps, the page change or SMB modal is left entirely to
                                // CheckSmbOwsOptions. Its return value is not used.
                                await _oobeSetupHelper.CheckSmbOwsOptions(_oobeArgs, (showSmb) =>
                                {
                                    ShowSmbPrinterModal = showSmb;
                                });
                            }
                        }
                    }
                }
                else
                {
                    // The manual-provider text is computed only for the log line. The outcome is
                    // OwsFailNoInternet and home either way.
                    string isManualProvider = _oobeSetupHelper.CurrentDevice.Discovery.ProviderGuid == DeviceProviderId.Manual ? "Manual" : "not Manual";
                    _logger?.LogInfo(() => "OOBE HandleDiscoveredFromPickerNetworkDevice IP:" + _oobeSetupHelper.CurrentDevice.IpAddress + " Provider:" + isManualProvider);
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailNoInternet;
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    });
                    return;
                }
            }

            _logger?.LogExit(nameof(HandleDiscoveredFromPickerNetworkDevice), logIt: true);
        }

        /// <summary>
        /// Treats the picked device as a USB printer. It checks whether the printer is USB-only or
        /// also has an IP, may switch to its network record, gathers port, Wi-Fi and business-model
        /// facts, and then routes to OWS, home or a USB-to-network page.
        /// </summary>
        private async Task HandleDiscoveredFromPickerUSBDevice()
        {
            _logger.LogEnter();
            if (_oobeSetupHelper.CurrentDevice != null)
            {
                // DiscoveredPrinters is replaced with a new one-item list rather than cleared, so
                // the USB device is the only discovered printer later pages see.
                _oobeSetupHelper.DiscoveredPrinters = new List<SmartAppDeviceDataContract>();
                _oobeSetupHelper.DiscoveredPrinters.Add(_oobeSetupHelper.CurrentDevice);
                _oobeSetupHelper.PrinterConnection = PrinterConnectionType.Usb;
                string printerIPAddress = string.Empty;
                // The callback hands back the printer's IP address, if any. printerIPAddress stays
                // empty when none is reported.
                bool isUsbOnly = await _oobeSetupHelper.SetupUtils.CheckUsbOnlyDevice(_oobeSetupHelper.CurrentDevice, (value) => { printerIPAddress = value; });

                bool oldUsb = false;
                // An online device that is not USB-connected is treated as an older USB case. Its
                // flow-entry count is forced to 2 so the USB-to-Wi-Fi UI shows again on going
                // back.
                if (_oobeSetupHelper.CurrentDevice.IsOnline && (!_oobeSetupHelper.CurrentDevice.IsUsbConnected))
                {
                    oldUsb = true;
                    // This relies on _oobeArgs.DevicePicked being set. That holds on this path,
                    // because DiscFromPicker comes from DevicePicked in
                    // UpdateTitleBasedonCurrentState.
                    _oobeArgs.DevicePicked.OobeFlowEntries = 2; // we will find wifi up so we need UI to change usb->wifi again in case they go back
                    _oobeSetupHelper.NumberOfOobeFlowEntries = _oobeArgs.DevicePicked.OobeFlowEntries;
                }

                if (!oldUsb)
                {
                    _oobeSetupHelper.IsUSBDevicePicked = true;
                    // Returning from the USB help page without an IP clears the USB-picked flag,
                    // which skips the Usb2Netw switch-back below.
                    if ((_oobeArgs.ContinueFrom == OobeLaunchFrom.BackFromUsbHelpPage.ToString()) && (string.IsNullOrEmpty(printerIPAddress)))
                    {
                        _oobeSetupHelper.IsUSBDevicePicked = false;
                    }
                    _logger?.LogInfo(Jarvis.Logger.LogLevel.Verbose, () => "IsUSBDevicePicked = " + _oobeSetupHelper.IsUSBDevicePicked + " ContinueFrom:" + _oobeArgs.ContinueFrom);
                }

                InitializingText = _resourceInstance.GetString("ConnectToOws/Text");

                // A printer that is not USB-only, picked over USB, is remembered so the flow can
                // switch back to USB later. Usb2Netw is recorded in the state string.
                if (!isUsbOnly && _oobeSetupHelper.IsUSBDevicePicked)
                {
                    _oobeSetupHelper.UsbSaveDevice = _oobeSetupHelper.CurrentDevice;
                    _oobeSetupHelper.NeedToSwitchBackToUSB = true;
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.Usb2Netw.ToString() + ",");
                }

                if (!string.IsNullOrEmpty(printerIPAddress))
                {
                    // When the USB printer reports an IP, it is rediscovered by address.
                    // CurrentDevice then becomes the network record, so the later IP checks see
                    // it.
                    var discovered = await _deviceManager.DeviceDiscoveryService.SearchByAddress(printerIPAddress);
                    if (discovered != null)
                    {
                        _logger?.LogInfo(Jarvis.Logger.LogLevel.Verbose, () => "USB printer with IP address:" + printerIPAddress);
                        // CurrentDevice is replaced by the network record found at the IP. Product
                        // characteristics are loaded for it, and the CDM check runs again on the
                        // new record.
                        _oobeSetupHelper.CurrentDevice = new SmartAppDeviceDataContract(discovered);
                        await _deviceManager.GetProductCharacteristics(_oobeSetupHelper.CurrentDevice,
                            _oobeSetupHelper.CurrentDevice?.ModelName); // need ds_serial & IsCdmHostedPrinter
                        await _oobeSetupHelper.CheckIfCdmPrinter();
                    }
                    else
                    {
                        _logger.LogError(() => "SearchByAddress:" + printerIPAddress + " failed");
                    }
                }
                // Both queries use the device manager's selected item, not CurrentDevice, which
                // may have just been replaced by the network record.
                _oobeSetupHelper.PrinterHasEthernetPort = await _oobeSetupHelper.SetupUtils.PrinterHasEthernetPorts(_deviceManager?.SelectedItem);
                _oobeSetupHelper.PrinterSupportsWifi = await _oobeSetupHelper.SetupUtils.PrinterSupportsWifi(_deviceManager?.SelectedItem);
                // The business model is fetched only when it is not yet known, the printer is CDM,
                // there is no IP, and there is internet.
                if (string.IsNullOrEmpty(printerIPAddress) && _oobeSetupHelper.IsCdmPrinter == true
                    && IXVEVO.ExtensionsVm.OobeSetup.Abstractions.BizModelEnum.None == _oobeSetupHelper.PrinterBizModel
                    && _oobeSetupHelper.ConnectionHelper.IsInternetAvailable())
                {
                    await _oobeSetupHelper.CheckPrinterBizModel();
                }
                // The recent selection is saved before any page is chosen.
                await _oobeSetupHelper.SaveRecentSelectedItem();
                if (_oobeArgs.IsAppSmb || true == _oobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode"))
                {
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    _logger?.LogInfo(() => "PrinterBizModel: " + _oobeSetupHelper.PrinterBizModel);
                    // A device with no network address that is not USB-only is sent to a
                    // USB-to-network page. E2E forces the move, Flex with offer 1 gets the Flex
                    // page, and any other model gets the recommendation page.
                    if (!isUsbOnly && string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.IpAddress))
                    {
                        if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.E2E)
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
                        }
                        else if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.Flex && _oobeSetupHelper.PrinterBizModelOffer == 1)
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
                        }
                        else
                        {
                            _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                        }
                    }
                    else
                    {
                        _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None),
                            _oobeArgs);
                    }
                }
                else
                {
                    // The async callback lets the OWS checks below be awaited on the UI thread.
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        WaitingForData = false;
                        // An older USB case goes home right away, with the flow-entry count
                        // already set to 2 above.
                        if (oldUsb)
                        {
                            _oobeSetupHelper.GoHome(_oobeArgs);
                        }
                        else if (isUsbOnly)
                        {
                            _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            // CanCreateOwsSession was copied from the launch arguments in
                            // FirstTimeInit, or from the picked device in
                            // UpdateTitleBasedonCurrentState. Without it the USB-only printer goes
                            // home.
                            if (_oobeSetupHelper.CanCreateOwsSession)
                            {
                                bool pageChanged = await _oobeSetupHelper.CheckSmbOwsOptions(
                                _oobeArgs,
                                (showSmb) => ShowSmbPrinterModal = showSmb,
                                (consentUrl) =>
                                {
                                    if (!string.IsNullOrWhiteSpace(consentUrl))
                                    {
                                        SetPrinterConsentUrl(consentUrl);
                                    }
                                });

                                // The consent and internet-error flags are checked too because the
                                // consent callback may have raised one of their dialogs. In that
                                // case the flow waits for the user instead of navigating.
                                if (!ShowSmbPrinterModal && !pageChanged && !ShowPrinterConsent && !ShowInternetConnectionError)
                                {
                                    // Reached only when nothing else took over. OdFlow picks the
                                    // OD check over the OWS start, as in Initialize's post-OOBE
                                    // branch.
                                    if (_oobeSetupHelper.OdFlow)
                                    {
                                        _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                                    }
                                    else
                                    {
                                        _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                                    }
                                }
                            }
                            else
                            {
                                await _oobeSetupHelper.GoHome(_oobeArgs);
                            }
                        }
                        else
                        {
                            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                            HelperObject = _oobeSetupHelper;
                            if (_oobeSetupHelper.CanCreateOwsSession)
                            {
                                bool pageChanged = await _oobeSetupHelper.CheckSmbOwsOptions(
                                _oobeArgs,
                                (showSmb) => ShowSmbPrinterModal = showSmb,
                                (consentUrl) =>
                                {
                                    if (!string.IsNullOrWhiteSpace(consentUrl))
                                    {
                                        SetPrinterConsentUrl(consentUrl);
                                    }
                                });

                                // A printer with a network address and no pending dialog goes to
                                // OWS or the OD check, and the callback returns without showing
                                // the USB-to-network pages.
                                if (!ShowSmbPrinterModal && !pageChanged)
                                {
                                    if (!string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice?.IpAddress)
                                        && !ShowPrinterConsent && !ShowInternetConnectionError)
                                    {
                                        if (_oobeSetupHelper.OdFlow)
                                        {
                                            _oobeSetupHelper.GoToPage(PageId.OobeCheckOd, _oobeArgs);
                                        }
                                        else
                                        {
                                            _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                                        }
                                        return;
                                    }
                                }

                                // Stops here whenever a modal, dialog or page change is pending.
                                // Only the no-UI case falls through to the USB-to-network pages.
                                if (ShowSmbPrinterModal || pageChanged || ShowPrinterConsent || ShowInternetConnectionError)
                                {
                                    _logger?.LogInfo(
                                        $"return with ShowSmbPrinterModal:{ShowSmbPrinterModal}, pageChanged:{pageChanged}," +
                                        $" ShowPrinterConsent:{ShowPrinterConsent} ShowInternetConnectionError:{ShowInternetConnectionError}"
                                    );
                                    return;
                                }
                                _logger?.LogInfo(
                                    $"ShowSmbPrinterModal:{ShowSmbPrinterModal}, pageChanged:{pageChanged}," +
                                    $" ShowPrinterConsent:{ShowPrinterConsent} ShowInternetConnectionError:{ShowInternetConnectionError}"
                                );
                            }

                            // SMB devices get no USB-to-network recommendation page.
                            if (_oobeSetupHelper.CurrentDevice != null && !_oobeSetupHelper.CurrentDevice.IsSmbDevice)
                            {
                                if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.E2E)
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeForceUsbToNetwork, _oobeArgs);
                                }
                                else if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.Flex && _oobeSetupHelper.PrinterBizModelOffer == 1)
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeFlexUsbToNetwork, _oobeArgs);
                                }
                                else
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeUsbToWifiRecommend, _oobeArgs);
                                }
                            }
                        }
                    });
                }
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Looks up online reset help for expired-beacon printers. A help link leads to the reset
        /// page, and otherwise the setup choice page is shown. Without internet, only the error
        /// flag is set and no navigation happens.
        /// </summary>
        private async Task StartupDeviceHelp(List<SmartAppDeviceDataContract> printers)
        {
            _logger.LogEnter();

            // Collects the reset help link. It stays empty when there is no internet, the lookup
            // fails or no "reset_page" link is returned.
            Dictionary<SmartAppDeviceDataContract, string> expBeaconPrinterHelpStrings = new Dictionary<SmartAppDeviceDataContract, string>();

            if (_oobeSetupHelper.ConnectionHelper.IsInternetAvailable())
            {
                ShowInternetConnectionError = false;
                // The expired-beacon printers are stored before the lookup, so the reset or setup
                // choice page can read them whatever the outcome.
                _oobeSetupHelper.ResetBeaconPrinters = printers;
                bool localDone = false;
                const int retryCount = 3;
                int retries = retryCount;
                try
                {
                    try
                    {
                        // The client is created once and reused. CreateDeviceHelpSwaggerClient may
                        // return null on failure, which makes the call below throw into the
                        // generic catch.
                        _lookupDeviceSwaggerClient = _lookupDeviceSwaggerClient ?? CreateDeviceHelpSwaggerClient();
                        _lookupDeviceSession = CreateLookupList(printers);
                        // The pre-decrement with retryCount = 3 allows at most two lookup
                        // attempts. The loop ends early once a response with a non-null Result
                        // sets localDone.
                        while (--retries > 0 && localDone == false)
                        {
                            try
                            {
                                // The user agent is rebuilt on each attempt. When building it
                                // fails, the request is still sent with a null user agent.
                                string userAgent = await FormatDeviceHelpUserAgent();
                                // The call carries the API key from CommonConventionsPerServer and
                                // the lookup array built just above for these printers.
                                var swaggerResp = await _lookupDeviceSwaggerClient.DeviceHelpLookupV2Async(CommonConventionsPerServer.Singleton.DDS_XAPIKEY, userAgent, _lookupDeviceSession);
                                if (swaggerResp?.Result != null)
                                {
                                    localDone = true;
                                    // Only the first link whose Rel is exactly "reset_page" is
                                    // used. A null or empty Href counts as no help.
                                    string expiredBeaconHelpLink = swaggerResp.Result.Links.FirstOrDefault(l => "reset_page" == l.Rel)?.Href;
                                    if (!string.IsNullOrEmpty(expiredBeaconHelpLink))
                                    {
                                        // The key is a fresh, empty device object, not one of the
                                        // looked-up printers. The dictionary therefore holds at
                                        // most one entry, and its key cannot be matched back to a
                                        // specific printer.
                                        expBeaconPrinterHelpStrings.Add(new SmartAppDeviceDataContract(), expiredBeaconHelpLink);

                                        // This check is only reached inside the branch for a
                                        // non-null Result, so swaggerResp itself is not null here.
                                        if (swaggerResp?.StatusCode >= 200)
                                        {
                                            _oobeSetupHelper.CumulativeStateString.Append("ResetBeac" + $"{swaggerResp.StatusCode}" + ",");
                                        }
                                    }
                                    else
                                    {
                                        // For example, a response with status 200 but no reset
                                        // link records "ResetBeacNoHelp200,".
                                        _oobeSetupHelper.CumulativeStateString.Append("ResetBeacNoHelp" + $"{swaggerResp.StatusCode}" + ",");
                                    }
                                }
                            }
                            catch (ApiException swe)
                            {
                                // A status above 500 waits 2 s and then breaks out of the retry
                                // loop instead of retrying. A status of exactly 500 or lower is
                                // rethrown to the outer ApiException handler. Either way, no
                                // second attempt follows an ApiException.
                                if (swe.StatusCode > 500)
                                {
                                    await Task.Delay(2000);
                                    break;
                                }
                                throw;
                            }
                        }
                    }
                    catch (ApiException swe)
                    {
                        // For example, a 404 from the lookup is rethrown by the inner handler and
                        // recorded here as "ResetBeacErr404,".
                        _oobeSetupHelper.CumulativeStateString.Append("ResetBeacErr" + $"{swe.StatusCode}" + ",");
                        _logger.LogException(() => { return "caught ApiException statuscode:" + swe.StatusCode; }, swe);
                    }
                    catch (Exception ep)
                    {
                        _oobeSetupHelper.CumulativeStateString.Append("ResetBeacErr" + ",");
                        _logger?.LogException("caught exception ", ep);
                    }
                }
                finally
                {
                    // With a current SynchronizationContext, the flag is set directly on the
                    // calling context. Without one, the property change is marshalled to the UI
                    // thread.
                    if (SynchronizationContext.Current != null)
                    {
                        WaitingForData = false;
                    }
                    else
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            WaitingForData = false;
                        });
                    }
                }

                // When no link was found, including after a caught error, the flow goes to the
                // setup choice page instead of the reset page.
                if (expBeaconPrinterHelpStrings.Count > 0)
                {
                    _oobeSetupHelper.ResetBeaconHelpStrings = expBeaconPrinterHelpStrings;
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        WaitingForData = false;
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;
                        _oobeSetupHelper.GoToPage(PageId.OobeResetBeacon, _oobeArgs);
                    });
                    return;
                }
                else
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        WaitingForData = false;
                        _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                        HelperObject = _oobeSetupHelper;
                        _oobeSetupHelper.GoToPage(PageId.OobeSetupChoice, _oobeArgs);
                    });
                }
            }
            else
            {
                // Without internet, only the error flag is raised. WaitingForData and the page
                // stay as they were until RetryHandler or the view acts.
                ShowInternetConnectionError = true;
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Builds a help lookup client that prefers HTTPS, uses the API URL for the configured
        /// stack and a 30 second timeout, and sends no authorization header. If any step throws,
        /// the client is disposed and null is returned.
        /// </summary>
        private Jarvis.SwaggerSvcs.Device.DeviceSwaggerClient CreateDeviceHelpSwaggerClient()
        {
            _logger?.LogEnter();
            Jarvis.SwaggerSvcs.Device.DeviceSwaggerClient swaggerClient = null;

            try
            {
                // The HTTP provider is created with no local file system and shares this page's
                // developer settings and logger.
                var httpProvider = new HPHttpProvider(_devSettings, localFileSys: null,
                    logger: _logger);
                swaggerClient = new Jarvis.SwaggerSvcs.Device.DeviceSwaggerClient(httpProvider);

                swaggerClient.BaseUrl = CommonConventionsPerServer.Singleton.STRATUS_API_URL(_devSettings.StackSetting);
                // The protocol capability is set up for the base URL just assigned, so the base
                // URL has to be set first.
                httpProvider.InitializeProtocolCapability(new Uri(swaggerClient.BaseUrl), preferHttps: true);
                swaggerClient.Timeout = TimeSpan.FromSeconds(30);
                // Clears the authorization header so the help lookup is sent without user
                // credentials. It relies on the API key passed with each call instead.
                swaggerClient.Client.AuthorizationHeader = new KeyValuePair<string, string>(null, null);
            }
            catch (Exception ex)
            {
                _logger?.LogException("", ex);
                swaggerClient?.Client?.Dispose();
                swaggerClient = null;
            }
            finally
            {
                _logger?.LogExit(() =>
                    "lookupDeviceSwagger :" + swaggerClient?.BaseUrl);
            }
            return swaggerClient;
        }

        private async Task<string> FormatDeviceHelpUserAgent()
        {
            try
            {
                // The platform, OS version, app version and app name all come from the helper's
                // system information.
                Jarvis.SysUtils.ISystemInfo sysInfo = _oobeSetupHelper.SetupUtils.SystemUtilities.SystemInfo;
                Jarvis.SysUtils.HP_Platform os = sysInfo.GetPlatform();
                string osVer = await sysInfo.GetOsVersion();

                string appVer = sysInfo.GetAppVersion(full: true);
                // Spaces are removed so the name stays one token in the user agent. For example,
                // "My App" becomes "MyApp".
                string appName = sysInfo.GetAppName()?.Replace(" ", ""); // Remove spaces for userAgenType compatibility

                string alpacaId = _oobeSetupHelper.AlpacaGuid;
                // Falls back to the deployed-app UUID when no Alpaca id came with the launch.
                if (string.IsNullOrEmpty(alpacaId))
                {
                    alpacaId = await AppTracking.Abstractions.TrackerSingleton.GetAppDeployedUuid();
                }
                // For example, this produces "AppName/<name> AppVer/<version> AppInstanceID/<id>
                // OS/<platform> OSVer/<os version>", with each value formatted as returned.
                return string.Format("AppName/{0} AppVer/{1} AppInstanceID/{2} OS/{3} OSVer/{4}",
                    appName, appVer, alpacaId, os, osVer);
            }
            catch (Exception e)
            {
                _logger?.LogException("", e);
                // Returns null on failure, and the lookup is still sent with a null user agent.
                return null;
            }
        }

        /// <summary>
        /// Builds one request entry per printer, in list order. It stores the array in the field
        /// and also returns it.
        /// </summary>
        private Jarvis.SwaggerSvcs.Device.Deviceinforeq_inner[] CreateLookupList(List<SmartAppDeviceDataContract> printers)
        {
            _logger?.LogEnter(() => $"printers: Count:{printers?.Count}");
            // For a null or empty list the field keeps its earlier value. If that value was null,
            // the exit log dereferences Length and throws.
            if (printers != null && printers.Count > 0)
            {
                _lookupDeviceSession = new Jarvis.SwaggerSvcs.Device.Deviceinforeq_inner[printers.Count];
                int ix = 0;
                Jarvis.SwaggerSvcs.Device.Deviceinforeq_inner rep;
                foreach (var printer in printers)
                {
                    // The model number comes from the Wi-Fi record's ProductSku. A printer without
                    // a Wi-Fi record sends null model number and SSID, but its Uuid and model name
                    // are still sent.
                    rep = new Jarvis.SwaggerSvcs.Device.Deviceinforeq_inner
                    {
                        DeviceUuid = printer.Uuid,
                        ModelNumber = printer.Discovery.WiFi?.ProductSku,
                        ModelName = printer.ModelName,
                        Ssid = printer.Discovery.WiFi?.Ssid
                    };
                    // For example, three printers fill indexes 0, 1 and 2 of a three-element
                    // array.
                    _lookupDeviceSession[ix] = rep;
                    _logger?.LogInfo(Jarvis.Logger.LogLevel.Verbose, () => $"_lookupDeviceSession[{ix}] = {rep.DeviceUuid} {rep.ModelNumber} {rep.ModelName} {rep.Ssid}");
                    ix++;
                }
            }
            _logger?.LogExit(() => $"_lookupDeviceSession :{_lookupDeviceSession.Length}");
            return _lookupDeviceSession;
        }

        /// <summary>
        /// Drops the cached client and request array. The next StartupDeviceHelp call then creates
        /// a new client and rebuilds the request.
        /// </summary>
        private void ClearSession()
        {
            _lookupDeviceSwaggerClient = null;
            _lookupDeviceSession = null;
        }

        /// <summary>
        /// Flag for the lost connection dialog. PrinterFailureHandler clears it when the answer
        /// came from that dialog.
        /// </summary>
        private bool _showLostConnectionError;

        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        /// <summary>
        /// Answer of the lost connection dialog: goes where the setup steps send that answer.
        /// </summary>
        public void PrinterFailureHandler(PageSubId resp, bool isLostConnection)
        {
            // Only a lost-connection answer clears the flag. Navigation always follows, to the
            // page NextSeahawkPage picks for this page and the given answer.
            if (isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
        }
    }
}
