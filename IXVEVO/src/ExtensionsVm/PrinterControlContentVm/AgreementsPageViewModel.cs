/*
 * Drives the welcome, consent and privacy-settings pages. It decides whether consent must be
 * shown, builds the web page URLs for consent, printer privacy, privacy management and account
 * deletion, and handles the callback URIs those pages raise. After consent it records the choices,
 * starts tracking, and routes the user to onboarding, home or back. The constructor only validates
 * dependencies and creates the ConsentsVm. InitializeSettings must run next, because it supplies
 * _helper, _appSettings, the title bar, the connection helper and the static alpaca guid that most
 * later methods use. Timing stamps gathered in LocalContext are copied into the tracker when the
 * continue callback arrives.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.DataCollection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.Agreements.Consents;
using System.Diagnostics;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.UsageTracking.Abstractions;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.OwsCommunication;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Auth;
using System.IO;
using static Pdsmq.Api;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Discovery;

namespace IXVEVO.ExtensionsVm.PrinterControlContentVm
{
    public class AgreementsPageViewModel : IXVEVO.ExtensionViewModels.CommonUi.BindableBase
    {
        /// <summary>
        /// Created once by InitializeSettings and kept for the life of the instance.
        /// CanContinueToHomePage, IsFirstLaunchComplete, PerformOnboardingNeeded and IsRetargeted
        /// return early when it is null. HandleCallback, ShowWelcomeContent and the settings
        /// loaders use it directly, so InitializeSettings has to run before them.
        /// </summary>
        AgreementsHelper _helper { get; set; }
        /// <summary>
        /// Set by every ShowWelcomeContent call. When true, HandleCallback stops after saving
        /// first-launch completion and does not route to home or onboarding.
        /// </summary>
        public bool LaunchedFromPSA { get { return _launchedFromPSA; } }
        /// <summary>
        /// Holds the callback handed to ShowWelcomeContent so the page can read it. It is replaced,
        /// possibly with null, on every ShowWelcomeContent call.
        /// </summary>
        public Action<bool?> PSAUserConsentAction { get { return _PsaUserConsentAction; } }

        /// <summary>
        /// Returns ConsentsVm that orchestrates Consents showing state and pub res/sub meths/events
        /// related to the Consents Vm instance
        /// </summary>
        public IXVEVO.ExtensionsVm.Agreements.Consents.ConsentsVm ConsentsVm { get { return _consentsVm; } }
        // Following converted from xam .forms...
        const string AGREEMENTS_AND_SETTINGS = "AgreementsAndSettings";
        const string PROMO_OPT_IN = "VirtualAlertsPromoOptIn";
        private bool _acceptDefaultSettings = true;
        const string USAGE_DATA_OPT_IN = "UsageDataOptIn";
        const string REVIEW_SETTINGS = "ReviewSettings";
        /// <summary>
        /// Static, so it holds the value of the last IsAppUsageDataOptedIn assignment made on any
        /// instance. It stays null until the first such assignment.
        /// </summary>
        public static bool? AppUsageDataOptin { get; set; }  // needed from DataCollector - which DataCollector cannot depend on this
        private IXVEVO.ExtensionsVm.Agreements.Consents.ConsentsVm _consentsVm = null;
        /// <summary>
        /// Starts as WelcomeContent and FreshInstall. InitializeSettings overwrites both, and
        /// ShowWelcomeContent and InitializeAgreementsSettings may change them again.
        /// </summary>
        ContentType _contentType = ContentType.WelcomeContent;
        UserType _userType = UserType.FreshInstall;
        IXVEVO.Jarvis.Logger.ILogHelper _logger = null;
        IConnectionHelper _connectionHelper = null;
        bool _waitingForData = false;
        bool _showPBUT = false;
        /// <summary>
        /// The nullable opt-ins stay null until InitializeAgreementsSettings or the continue
        /// callback assigns them. Null means not loaded yet.
        /// </summary>
        bool? _isWebServicesOptedIn = null;
        bool? _isPrinterRegistrationOptedIn = null;
        bool? _isVirtualAlertsPromoOptedIn = null;
        bool? _isPrinterTrackingOptedIn = null;
        bool? _isAppUsageDataOptedIn = null;
        bool _isUpgrade = false;
        readonly ISystemInfo _systemInfo;
        /// <summary>
        /// Maps step names to local times in round-trip "O" format: Start_ShowConsents,
        /// End_ShowConsents and Load_WelcomePageUrl. Each step overwrites its own key, so only the
        /// latest time per step survives. HandleCallback copies every entry into the tracker
        /// context.
        /// </summary>
        public Dictionary<string, string> LocalContext = new Dictionary<string, string>();
        readonly IXVEVO.Jarvis.DeviceSvcs.IDeviceManager _deviceManager;
        IShellTitleBar _shellTitleBar = null;
        string _appName = null;
        IAppSettings _appSettings = null;
        string _settingsFileName = null;
        string _versionString = null;
        /// <summary>
        /// Static, so an instance created by a new page factory sees the guid stored by an earlier
        /// instance until its own InitializeSettings replaces it. It is used in the callback
        /// prefix, in the manage-privacy and welcome URLs, and for onboarding navigation.
        /// </summary>
        static string _alpacaGuid = null;
        /// <summary>
        /// The last key passed to UpdateCloudFeatureContext. Because it is static, a repeat call
        /// that builds the same key from the same region and guid skips the update.
        /// </summary>
        static string _saveLdKey = null;
        string _appDeployedID = null;
        bool? _previousAppUsageDataOptedIn = null;
        bool _showNoInternetConnectionModal = false;
        bool _showUnrecoverableErrorModal = false;
        string _welcomePageUrl = null;
        string _deleteAccountPageUrl = null;
        string _printerPrivacyUrl = null;
        string _deleteAccountUrl = null;
        string _managePrivacyUrl = null;
        string _peptoStatement = null;
        bool _isHpcUserLoggedIn = false;
        bool _checkingInternet = false;
        bool _isInRetargetedOptinFlow = false;
        string _langCode = string.Empty;
        string _countryCode = string.Empty;
        bool _launchedFromPSA = false;
        Action<bool?> _PsaUserConsentAction = null;
        // save during Initialization to reuse if there is no internet
        bool _saveIsUpgrading = false;
        bool _saveIsRetargeted = false;
        string _saveSettingVersion = null;
        bool _saveSkipWelcome = false;


        public string ShouldShowConsents { get; set; } = default;
        /// <summary>
        /// Tick count of the local app start time. HandleCallback turns it back into a local
        /// DateTime for the AppStart stamp. If it is left at 0, the stamp shows the year 0001.
        /// </summary>
        public long StartTime { get; set; }
        public string AlpacaGUID { get { return _alpacaGuid; } }
        /// <summary>
        /// Each read also rewrites _appDeployedID. With _appName "X" and _versionString "1.2" the
        /// result is "X App/1.2". Before InitializeSettings both are null and the result is "
        /// App/".
        /// </summary>
        public string AppDeployedID { get { return _appDeployedID = _appName + " App/" + _versionString; } }
        public string WelcomePageUrl { get { return _welcomePageUrl; } set { SetProperty(ref _welcomePageUrl, value); } }
        public string PrinterPrivacyUrl { get { return _printerPrivacyUrl; } set { SetProperty(ref _printerPrivacyUrl, value); } }
        public string DeleteAccountUrl { get { return _deleteAccountUrl; } set { SetProperty(ref _deleteAccountUrl, value); } }
        public string ManagePrivacyUrl { get { return _managePrivacyUrl; } set { SetProperty(ref _managePrivacyUrl, value); } }
        /// <summary>
        /// Set to true by InitializeSettings right after the DataCollector step, before the logon
        /// check. It is true even when that method returns early for a missing logon service.
        /// </summary>
        public bool IsInitialized { get; set; }
        public ContentType ContentType { get { return _contentType; } set { SetProperty(ref _contentType, value); } }
        public UserType TypeOfUser { get { return _userType; } set { SetProperty(ref _userType, value); } }
        public bool IsHpcUserLoggedIn { get { return _isHpcUserLoggedIn; } set { SetProperty(ref _isHpcUserLoggedIn, value); } }
        public bool ShowAgreementsPage { get; set; } = false;
        public bool ShowPBUTConsent { get { return _showPBUT; } set { SetProperty(ref _showPBUT, value); } }
        public bool WaitingForData { get { return _waitingForData; } set { SetProperty(ref _waitingForData, value); } }

        public bool ShowNoInternetConnectionModal
        {
            get { return _showNoInternetConnectionModal; }
            set { SetProperty(ref _showNoInternetConnectionModal, value); }
        }

        public bool ShowUnrecoverableErrorModal
        {
            get { return _showUnrecoverableErrorModal; }
            set { SetProperty(ref _showUnrecoverableErrorModal, value); }
        }

        public bool? IsWebServicesOptedIn { get { return _isWebServicesOptedIn; } set { SetProperty(ref _isWebServicesOptedIn, value); } }
        public bool? IsPrinterRegistrationOptedIn { get { return _isPrinterRegistrationOptedIn; } set { SetProperty(ref _isPrinterRegistrationOptedIn, value); } }
        public bool? IsVirtualAlertsPromoOptedIn { get { return _isVirtualAlertsPromoOptedIn; } set { SetProperty(ref _isVirtualAlertsPromoOptedIn, value); } }
        public bool? IsPrinterTrackingOptedIn { get { return _isPrinterTrackingOptedIn; } set { SetProperty(ref _isPrinterTrackingOptedIn, value); } }
        public bool? IsAppUsageDataOptedIn 
        { 
            get 
            { 
                return _isAppUsageDataOptedIn; 
            } 
            set 
            { 
                // SetProperty raises a change only when the value differs. The static copy is
                // assigned on every set, even when the value is unchanged.
                SetProperty(ref _isAppUsageDataOptedIn, value);
                AppUsageDataOptin = _isAppUsageDataOptedIn;  // needed from DataCollector - which DataCollector cannot depend on this
            } 
        }
        public bool? PreviousAppUsageDataOptedIn { get { return _previousAppUsageDataOptedIn; } set { SetProperty(ref _previousAppUsageDataOptedIn, value); } }
        public bool IsInRetargetedOptinFlow { get { return _isInRetargetedOptinFlow; } set { SetProperty(ref _isInRetargetedOptinFlow, value); } }
        /// <summary>
        /// True only for WelcomeContent and OobeAgreement. The value is computed from _contentType
        /// on each read.
        /// </summary>
        public bool ShowContinueButton { get { return _contentType == ContentType.WelcomeContent || _contentType == ContentType.OobeAgreement; } }

        public bool AcceptDefaultSettings
        {
            get { return _acceptDefaultSettings; }
            set { SetProperty(ref _acceptDefaultSettings, value); }
        }

        public bool IsUpgrade
        {
            get { return _isUpgrade; }
            set { SetProperty(ref _isUpgrade, value); }
        }

        public bool CheckingInternet
        {
            get { return _checkingInternet; }
            set { SetProperty(ref _checkingInternet, value); }
        }

        /// <summary>
        /// Takes its dependencies and throws ArgumentNullException for a null systemInfo,
        /// httpProvider, appSettings or deviceManager. The logger is optional, and every log call
        /// tolerates null. appSettings is only passed on to ConsentsVm here; InitializeSettings
        /// receives it again and stores it. The base call passes PageId.Welcome and PageId.None.
        /// </summary>
        public AgreementsPageViewModel(ISystemInfo systemInfo, IXVEVO.Jarvis.Http.IHttpProvider httpProvider, IAppSettings appSettings, IXVEVO.Jarvis.DeviceSvcs.IDeviceManager deviceManager, IXVEVO.Jarvis.Logger.ILogHelper logger = null)
            : base(PageId.Welcome, PageId.None)
        {
            _logger = logger;
            _logger?.LogEnter();

            _systemInfo = systemInfo;
            if (_systemInfo == null)
            {
                throw new ArgumentNullException("systemInfo");
            }

            if (httpProvider == null)
            {
                throw new ArgumentNullException("httpProvider");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            _deviceManager = deviceManager;
            if (_deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            // The ConsentsVm shares the same HTTP provider, system info, settings and logger. It
            // lives as long as this view model and is reached through ConsentsVm,
            // ShowWelcomeContent, ContinueButtonHandler and LoadWelcomePageURL.
            _consentsVm = new ConsentsVm(httpProvider, systemInfo, appSettings, logger);
            if (_consentsVm == null)
            {
                throw new ArgumentNullException("_consentsVm");
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// Need to call this at least once during app initialization because a completely new page factory provides
        /// us a new instance of this viewmodel.
        /// </summary>
        public async Task InitializeSettings(string versionString, IAppSettings appSettings, string settingsFileName, ContentType contentType, UserType userType, IShellTitleBar shellTitleBar,
            IConnectionHelper connectionHelper)
        {
            _logger?.LogEnter(() => $"versionString:{versionString} ContentType: {contentType} UserType: {userType}");

            // ContentType and TypeOfUser are assigned before the argument checks below. A thrown
            // ArgumentNullException still leaves these two updated.
            this.ContentType = contentType;
            this.TypeOfUser = userType;

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            // A null or empty settingsFileName is rejected. connectionHelper is not checked: when
            // it is null, the internet checks treat the app as offline.
            if (string.IsNullOrEmpty(settingsFileName))
            {
                throw new ArgumentNullException("settingsFileName");
            }

            if (shellTitleBar == null)
            {
                throw new ArgumentNullException("shellTitleBar");
            }

            // The app name comes from the static system utility and feeds AppDeployedID.
            _appName = IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName();
            _appSettings = appSettings;
            _settingsFileName = settingsFileName;
            _versionString = versionString;
            _shellTitleBar = shellTitleBar;
            _connectionHelper = connectionHelper;

            // The helper is built only on the first call. A later call with a different version or
            // settings file keeps the first helper and its version string.
            if (_helper == null)
            {
                _helper = new AgreementsHelper(_versionString, _appSettings, _logger);
                _helper.AppSettingsXml = settingsFileName;
            }

            // ConsentsVm initializes with the same helper and returns the alpaca guid. The guid is
            // stored in the static field, so it replaces the value for every instance.
            _alpacaGuid = await _consentsVm.InitializeSettings(versionString, settingsFileName, connectionHelper, _helper);
            //
            // This is our app's chance to turn on DataCollector.
            //
            if (false == DataCollector.Instance.Initialized())
            {
                // DataCollector is a process-wide singleton and is set up only once. Later
                // instances skip this block, so its DeviceManager, AppSettings and VersionString
                // stay as the first instance set them. The "desktop" literal and the two nulls are
                // passed through unchanged.
                DataCollector.Instance.Initialize(
                    _alpacaGuid,
                    CommonConventionsPerServer.Singleton.JARVIS_TM_CLIENT_ID,
                    CommonConventionsPerServer.Singleton.DATAVALVE_CLIENT_ID,
                    "desktop",
                    null,
                    null,
                    _logger
                    );
                DataCollector.Instance.DeviceManager = _deviceManager;
                DataCollector.Instance.AppSettings = _appSettings;
                DataCollector.Instance.VersionString = _versionString;
            }

            this.IsInitialized = true;

            // With no active logon service, the method returns here. IsHpcUserLoggedIn keeps its
            // previous value and the exit log is skipped.
            var currentUser = LogonServiceActive.Instance;
            if (currentUser == null)
            {
                return;
            }

            // Logged in means a non-null access code, so an empty string counts as logged in.
            // UpdateGrandfatheringOnLoginData instead treats an empty code as not logged in.
            IsHpcUserLoggedIn = currentUser.AccessCode != null;

            _logger?.LogExit(() => $"IsHpcUserLoggedIn:{IsHpcUserLoggedIn} _alpacaGuid:{_alpacaGuid}");
        }

        #region Settings Management
        /// <summary>
        /// Reads the consent-update path from app settings and appends it to the base URI, with
        /// trailing slashes trimmed from the base. It then adds the printer UUID and the continue
        /// and back callback URIs as query parameters. For example, base "B/" and path "/p" give
        /// "B/p?printerUUID=…&amp;primaryButton=…&amp;secondaryButton=…". It returns null when the
        /// setting is missing or empty.
        /// </summary>
        public async Task<string> LoadPrinterPrivacySettingsUri(string uuid)
        {
            bool bSuccess = true;
            string Uri = null;

            string settingsFile = "HPPrinterControlSettings.xml";
            settingsFile = "HPSmartSettings.xml";

            string printerUsageConsentUpdateUrlSetting = string.Empty;
            // The null-conditional returns null when the setting record is absent. IsNullOrEmpty
            // then treats that the same as an empty value.
            printerUsageConsentUpdateUrlSetting = (await _appSettings.GetAppSetting(settingsFile, "PrinterUsageConsentUpdateUrlSetting"))?.SettingValue;
            if (string.IsNullOrEmpty(printerUsageConsentUpdateUrlSetting))
            {
                _logger?.LogError(() => $"could not get setting PrinterUsageConsentUpdateUrlSetting");
                bSuccess = false;
            }

            if (bSuccess)
            {
                StringBuilder uriStr = new StringBuilder();
                uriStr.Append(Conventions.CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/')).Append(printerUsageConsentUpdateUrlSetting).Append("?");
                // EscapeDataString percent-encodes every reserved character, so a ':' in the UUID
                // becomes %3A and the callback URIs appear with ':' and '/' encoded.
                // LoadSettingsBasedOnContentType strips the "urn:" and "uuid:" prefixes before
                // calling this.
                uriStr.Append(System.Uri.EscapeDataString("printerUUID") + "=").Append(System.Uri.EscapeDataString(uuid)).Append("&");
                uriStr.Append(System.Uri.EscapeDataString("primaryButton") + "=").Append(System.Uri.EscapeDataString("hpsmart://continue")).Append("&");
                uriStr.Append(System.Uri.EscapeDataString("secondaryButton") + "=").Append(System.Uri.EscapeDataString("hpsmart://back"));
                Uri = uriStr.ToString();
            }
            // The exit log is skipped when no logger was supplied.
            _logger?.LogExit(() => "return URI: " + Uri);
            return Uri;
        }

        /// <summary>
        /// Dispatches on the URI's prefix. The old welcome prefix, the back callback and the
        /// continue callback are handled. Any other URI leaves both flags false, so only the exit
        /// log runs. Continue saves the privacy choices, updates tracking and then routes on like
        /// the old prefix does. Back just navigates back with the software back button restored.
        /// </summary>
        public async Task HandleCallback(Uri uri)
        {
            _logger?.LogEnter(() => $"uri: {uri}");

            bool required = false;
            bool needToHideBackButton = false;

            // Built from the current static guid. When the guid is null, the interpolation leaves
            // nothing after "AppInstanceID=".
            string oldWelcomeUriPrefix = $"hpsmart://welcome/AppInstanceID={_alpacaGuid}";
            if (uri.ToString().StartsWith(oldWelcomeUriPrefix))
            {
                _logger.LogError(() => $"we should not be getting OLD Welcome callback URI: {uri}");
                // The old welcome callback saves nothing. It only sets the two flags, so the
                // routing at the end still runs.
                required = true;
                needToHideBackButton = true;
            }
            else if (uri.ToString().StartsWith("hpsmart://back"))
            {
                // The back button is shown again before going back. needToHideBackButton stays
                // false, so no first-launch or onboarding routing follows.
                _shellTitleBar.HideSwBackButton(false);
                _shellTitleBar.GoBack();
            }
            else if (uri.ToString().StartsWith("hpsmart://continue"))
            {
                // Captured before the settings are saved, so the Callback_UserConsent stamp marks
                // when the callback arrived rather than when processing finished.
                long start = DateTime.Now.Ticks;
                bool analytics = false;
                bool advertising = false;
                bool personalization = false;
                // The helper parses the callback URL, reports each consent through its setter and
                // returns true when it saved them. Any consent it does not report stays at its
                // false default.
                required = await _helper.SavePrivacySettingsFromCallbackUrl(_versionString, uri.AbsoluteUri,
                    (bool val) => { analytics = val; },
                    (bool val) => { advertising = val; },
                    (bool val) => { personalization = val; });

                // Only a successful save runs the tracking, UI event and background registration.
                // On failure the error is logged, yet the back-button flag below is still set, so
                // routing continues.
                if (true == required)
                {
                    // Update the data collection agreement setting.
                    IsAppUsageDataOptedIn = analytics;

                    // The whole tracker block is skipped when the usage tracker singleton or its
                    // PdsmqApi is missing.
                    if (UsageTrackerSingleton.Instance != null && UsageTrackerSingleton.Instance.PdsmqApi != null)
                    {
                        //
                        // START - Trying to force data gathering since PDSMQ wasn't collecting data after the upgrade
                        // in HPC2 to HPC3. Turning on data gathering after upgrade worked. As well as the initial startup.
                        //
                        await UsageTrackerSingleton.Instance.PdsmqApi.SetUserOptInAsync(true);
                        //
                        // END
                        //

                        await TrackerSingleton.SetUserOptInAsync(analytics);
                        // Clears the tracker context, adds AppStart, copies every LocalContext
                        // stamp, then adds the callback and transition times before sending. It
                        // clears the context again afterwards so the stamps do not ride along on a
                        // later send. A LocalContext entry named AppStart would replace the first
                        // stamp because the copy comes after it.
                        if (TrackerSingleton.Instance != null)
                        {
                            // new DateTime(ticks, Local) with the "O" format yields an ISO 8601
                            // round-trip string that includes the local offset.
                            DateTime dtUcdeStart = new DateTime(StartTime, DateTimeKind.Local);
                            DateTime dtCallback = new DateTime(start, DateTimeKind.Local);

                            TrackerSingleton.Instance.LocalContext.Clear();
                            TrackerSingleton.Instance.LocalContext["AppStart"] = dtUcdeStart.ToString("O");
                            foreach (var localContextItem in this.LocalContext)
                            {
                                TrackerSingleton.Instance.LocalContext[localContextItem.Key] = localContextItem.Value;
                            }
                            TrackerSingleton.Instance.LocalContext["Callback_UserConsent"] = dtCallback.ToString("O");
                            TrackerSingleton.Instance.LocalContext["Call_TransitionToOws"] = DateTime.Now.ToString("O");
                            await TrackerSingleton.SendTimingData(
                                TrackerSingleton.Instance.AppFlow, "", "WelcomePage", "TrackingStarted",
                                TrackerSingleton.Instance.LocalContext, TrackerSingleton.Instance.AppDeviceModelName, _logger);
                            TrackerSingleton.Instance.LocalContext.Clear();
                        }
                    }

                    string uiAction = null;
                    // Three true gives AcceptAll, three false gives DeclineAll, and any mix, such
                    // as analytics only, gives Manage.
                    if (analytics && advertising && personalization)
                        uiAction = "AcceptAll";
                    else if (false == analytics && false == advertising && false == personalization)
                        uiAction = "DeclineAll";
                    else
                        uiAction = "Manage";

                    DataCollector.Instance.SendSimpleUiEventAction(
                                                    SimpleUiAction.ControlButtonClicked,
                                                    "AppWelcome",
                                                    "Privacy-v01",
                                                    "/",
                                                    null,
                                                    uiAction,
                                                    null,
                                                    null
                                                    );

                    // This call is not awaited, so InvalidateCache and the routing below run
                    // without waiting for background-task registration. When no tracker instance
                    // exists, PDSMQ is started just for the registration and shut down afterwards
                    // with the 10000 argument.
                    AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
                    {
                        if (TrackerSingleton.Instance == null)
                        {
                            await UsageTrackerSingleton.Instance.PdsmqApi.StartupAsync(
                                TrackerSingleton.OnRampData.AppName,
                                WhyType.Plan,
                                TrackerSingleton.OnRampData.How,
                                false,
                                false
                            );
                        }

                        bool isRegistered = await UsageTrackerSingleton.Instance.UtBackgroundTaskBuilder.RegisterAsync();
                        _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, () => "UsageTrackingBackgroundTask isRegistered = " + isRegistered);

                        if (TrackerSingleton.Instance == null)
                        {
                            await UsageTrackerSingleton.Instance.PdsmqApi.ShutdownAsync(10000);
                        }
                    });
                    // Runs right after the background work is queued, on both outcomes of the
                    // tracker checks.
                    DataCollector.Instance.InvalidateCache();
                }
                else
                {
                    _logger?.LogError(() => "error in uri: " + uri.AbsoluteUri);
                }

                // Continue always sets this flag, whether or not the save succeeded.
                needToHideBackButton = true;
            }

            // For the welcome page, first-launch completion is saved before routing. The
            // manage-settings web view goes home on the UI thread and ends the method. Other
            // content types skip both steps and go straight to the PSA and region checks.
            if (needToHideBackButton)
            {
                if (ContentType == ContentType.WelcomeContent)
                {
                    await SetFirstLaunchComplete();
                }
                else if (ContentType == ContentType.ManageSettingsWv)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        _shellTitleBar?.GoHome();
                    });
                    return;
                }

                // A PSA launch ends here: the consent result is saved, but there is no home or
                // onboarding navigation.
                if (LaunchedFromPSA)
                {
                    return;
                }

                OwsSetupOnboardingType onboardingType = OwsSetupOnboardingType.unknown;
                // The CN region goes straight home without asking about onboarding. Elsewhere the
                // helper decides: a known onboarding type opens the onboarding page, an unknown
                // type goes home, and when onboarding is not needed nothing navigates here.
                if (_systemInfo.GetCurrentRegion() == "CN")
                {
                    _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, "Skipping Value Prop for CN region");
                    _shellTitleBar?.GoHome();
                }
                else if (await _helper.IsOnboardingNeeded((v) => { onboardingType = v; }))
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        if (OwsSetupOnboardingType.unknown != onboardingType)
                        {
                            await NavigateToOwsUserOnboardingPage(OobeLaunchFrom.UserOnboardingLaunch.ToString(), _alpacaGuid, onboardingType);
                        }
                        else
                        {
                            _shellTitleBar?.GoHome();
                        }
                    });

                    // After an app upgrade with a non-empty access code, signout is stored as the
                    // OwsOnboardingTypeNeeded value under the current version. A save failure is
                    // only logged.
                    if (onboardingType == OwsSetupOnboardingType.appUpgrade)
                    {
                        if (false == string.IsNullOrEmpty(IXVEVO.Jarvis.Auth.LogonServiceActive.Instance?.AccessCode))
                        {
                            _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, () => $"SaveAppSetting OwsOnboardingTypeNeeded to signout");
                            if (false == await _appSettings.SaveAppSetting("HPPrinterControlSettings.xml", _versionString, "OwsOnboardingTypeNeeded", OwsSetupOnboardingType.signout.ToString()))
                            {
                                _logger?.LogError(() => $"Failed to save app settings for OwsOnboardingTypeNeeded ");
                            }
                        }
                    }
                }
            }
            _logger?.LogExit(() => $"required: {required}");
        }
        #endregion Settings Management

        #region Actions to execute on UI switch
        /// <summary>
        /// Returns true when something was shown: the welcome page, the welcome error screen or the
        /// onboarding page. Otherwise it marks first launch complete and falls back to onboarding
        /// or home before returning false. A retargeted, non-upgrading user never gets the welcome
        /// page. The PSA flag and action are stored first, on every call.
        /// </summary>
        public async Task<bool> ShowWelcomeContent(bool isUpgrading, bool retargeted, string settingVersion, bool launchedFromPSA = false,
            Action<bool?> psaConsentAction = null, bool skipWelcome = false)
        {
            _logger?.LogEnter(() => $"ShowWelcomeContent isUpgrading:{isUpgrading} retargeted:{retargeted} settingVersion:{settingVersion}");
            _launchedFromPSA = launchedFromPSA;
            _PsaUserConsentAction = psaConsentAction;
            bool success = false;
            bool showWelcome = false;

            // && binds tighter than ||, so this equals !retargeted || isUpgrading. Retargeted
            // without upgrading skips the internet check; the other three combinations check it.
            if (!retargeted || retargeted && isUpgrading)
            {
                // A null connection helper counts as offline. The arguments are then saved for
                // ContinueButtonHandler and the no-internet modal is raised.
                if (_connectionHelper != null && _connectionHelper.IsInternetAvailable(""))
                {
                    ShowNoInternetConnectionModal = false;
                }
                else
                {
                    // remember these settings to use again during ContinueCommand
                    _saveIsUpgrading = isUpgrading;
                    _saveIsRetargeted = retargeted;
                    _saveSettingVersion = settingVersion;
                    _saveSkipWelcome = skipWelcome;
                    ShowNoInternetConnectionModal = true;
                }
            }
            else
            {
                // This branch leaves the modal flag as it was. A flag still true from an earlier
                // call sends control to ShowErrorOnWelcomeScreen, which returns false for this
                // retargeted, non-upgrading case.
                success = false;
            }

            if (ShowNoInternetConnectionModal)
            {
                // Offline users see the welcome screen in its error state unless skipWelcome is
                // set. The consent check is deferred to ContinueButtonHandler.
                success = ShowErrorOnWelcomeScreen(isUpgrading, retargeted, skipWelcome);
            }
            else
            {
                if (!retargeted || retargeted && isUpgrading)
                {
                    // Adding when absent and overwriting when present keeps exactly one stamp per
                    // key, updated on each call.
                    if (!LocalContext.ContainsKey("Start_ShowConsents"))
                    {
                        LocalContext.Add("Start_ShowConsents", DateTime.Now.ToString("O"));
                    }
                    else
                    {
                        LocalContext["Start_ShowConsents"] = DateTime.Now.ToString("O");
                    }
                    bool showConsents = false;
                    string consentUrl = null;
                    // check and see if consents are needed
                    success = await _consentsVm.ShouldShowConsents(isUpgrading, retargeted, (bool value) => { showConsents = value; },  (string value) => { consentUrl = value; });
                    if (!success)
                    {
                        // A failed consent check raises the unrecoverable-error modal and shows
                        // the welcome error screen. The method's result is that screen's result.
                        ShowUnrecoverableErrorModal = true;
                        success = ShowErrorOnWelcomeScreen(isUpgrading, retargeted, skipWelcome);
                    }
                    else
                    {
                        // load the Agreements settings that have been retrieved sometimes...
                        var appUsageDataOptinSetting = await _helper.GetSetting("AppUsageDataOptin");
                        ContentType = ContentType.WelcomeContent;
                        if (isUpgrading)
                        {
                            TypeOfUser = UserType.AppUpgrade;
                        }
                        else if (appUsageDataOptinSetting != null)
                        {
                            TypeOfUser = UserType.Retargeted;
                        }
                        else
                        {
                            TypeOfUser = UserType.FreshInstall;
                        }

                        if (showConsents)
                        {
                            showWelcome = true;
                        }
                        else
                        {
                            // No consent to show means failure here, which leads to the fallback
                            // block below.
                            success = false;
                        }
                        _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"ShowWelcome:{showWelcome} ");

                        if (!LocalContext.ContainsKey("End_ShowConsents"))
                        {
                            LocalContext.Add("End_ShowConsents", DateTime.Now.ToString("O"));
                        }
                        else
                        {
                            LocalContext["End_ShowConsents"] = DateTime.Now.ToString("O");
                        }
                        // Navigation needs the title bar. Without one, nothing navigates, but
                        // success keeps the true it got from the consent check.
                        if (_shellTitleBar != null)
                        {
                            if (showWelcome)
                            {
                                success = true;
                                _shellTitleBar?.NavigateTo(PageId.Welcome, new PrinterControlContentArgs(
                                                                                launchFrom: null,
                                                                                contentType: ContentType.WelcomeContent,
                                                                                userType: TypeOfUser));
                            }
                        }
                        if (!showWelcome)
                        {
                            success = false;
                        }
                    }
                }
                else
                {
                    success = false;
                }
            }

            // Runs whenever nothing was shown. It calls the helper directly to mark first launch
            // complete, bypassing this class's logging wrapper, then routes as HandleCallback
            // does. Success turns true only inside the UI-thread callback, when the onboarding
            // page is opened.
            if (!success)
            {
                _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "no welcome to display returning false");
                await _helper.SetFirstLaunchComplete();
                OwsSetupOnboardingType onboardingType = OwsSetupOnboardingType.unknown;
                if (_systemInfo.GetCurrentRegion() == "CN")
                {
                    _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, "Skipping Value Prop for CN region");
                    _shellTitleBar?.GoHome();
                }
                else if (await _helper.IsOnboardingNeeded((v) => { onboardingType = v; }))
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        if (OwsSetupOnboardingType.unknown != onboardingType)
                        {
                            await NavigateToOwsUserOnboardingPage(OobeLaunchFrom.UserOnboardingLaunch.ToString(), _alpacaGuid, onboardingType);
                            success = true;
                        }
                        else
                        {
                            _shellTitleBar?.GoHome();
                        }
                    });

                    if (onboardingType == OwsSetupOnboardingType.appUpgrade)
                    {
                        if (false == string.IsNullOrEmpty(IXVEVO.Jarvis.Auth.LogonServiceActive.Instance?.AccessCode))
                        {
                            _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, () => $"SaveAppSetting OwsOnboardingTypeNeeded to signout");
                            if (false == await _appSettings.SaveAppSetting("HPPrinterControlSettings.xml", _versionString, "OwsOnboardingTypeNeeded", OwsSetupOnboardingType.signout.ToString()))
                            {
                                _logger?.LogError(() => $"Failed to save app settings for OwsOnboardingTypeNeeded ");
                            }
                        }
                    }
                }
            }
            _logger?.LogExit("ShowWelcomeContent");
            return success;
        }

        /// <summary>
        /// Returns the helper's answer. The callback runs only when onboarding is needed;
        /// returnOnboardingType must then be non-null, or Invoke throws NullReferenceException.
        /// </summary>
        public async Task<bool> CheckOnboardingNeededFlag(Action<OwsSetupOnboardingType> returnOnboardingType)
        {
            OwsSetupOnboardingType onboardingType = OwsSetupOnboardingType.unknown;
            bool onboardingNeeded = await _helper.IsOnboardingNeeded((v) => { onboardingType = v; });
            // The onboarding type is handed back only when onboarding is needed.
            if (onboardingNeeded)
            {
                returnOnboardingType.Invoke(onboardingType);
                _logger?.LogError("we cannot navigate to Home");
            }
            return onboardingNeeded;
        }

        /// <summary>
        /// Navigates to the welcome page in its error state, with user type AppUpgrade or
        /// FreshInstall (never Retargeted). It returns true when navigation was requested.
        /// Retargeted without upgrading returns false, and so does skipWelcome, with no navigation.
        /// With a null title bar it still returns true.
        /// </summary>
        bool ShowErrorOnWelcomeScreen(bool isUpgrading, bool retargeted, bool skipWelcome)
        {
            bool show = false;
            if (!retargeted || retargeted && isUpgrading)
            {
                show = true;
                UserType type = UserType.Unknown;
                if (isUpgrading)
                {
                    type = UserType.AppUpgrade;
                }
                else
                {
                    type = UserType.FreshInstall;
                }
                if (!skipWelcome)
                {
                    _shellTitleBar?.NavigateTo(PageId.Welcome, new PrinterControlContentArgs(
                                                                null,
                                                                ContentType.WelcomeContent,
                                                                type));
                }
                else
                {
                    show = false;
                }
            }
            else
            {
                show = false;
            }

            return show;
        }

        /// <summary>
        /// Works out four flags and reports them through the callbacks at the end. First it checks
        /// the legacy upgrade, then whether the stored token still works, then writes the
        /// grandfathered setting, and finally reconciles the onboarding-complete setting with the
        /// login state. The reported logged-in value is replaced by the onboarding result, so both
        /// must hold for the user to count as logged in.
        /// </summary>
        public async Task UpdateGrandfatheringOnLoginData(bool isUpgrading, string settingVersion, bool tokenWasInvalidated, Action<bool> returnIsLegacyUser,
            Action<bool> returnIsHpcUserLoggedIn, Action<bool> returnIsUserOnboardingDone, Action<bool> returnTokenWasInvalidated)
        {
            _logger?.LogEnter(() => $"isUpgrading:{isUpgrading} ver:{settingVersion} tokenInv:{tokenWasInvalidated}");
            // Start ticks for every LogTiming call, so each timing entry shows time elapsed since
            // entry.
            long start = DateTime.Now.Ticks;
            bool isLegacyUser = false;
            bool isHpcUserLoggedIn = false;
            bool isUserOnboardingDone = false;
            bool istokenWasInvalidated = tokenWasInvalidated;
            // Without a helper, isLegacyUser stays false.
            if (_helper != null)
            {
                isLegacyUser = await _helper.IsPreUCDEToPostUCDEUpgrade(settingVersion);
                _logger?.LogTiming("IsPreUCDEToPostUCDEUpgrade done at ", start);
            }

            if (null != LogonServiceActive.Instance)
            {
                // This first estimate, a non-null code, is replaced by the token fetch result
                // whenever the code is non-empty.
                isHpcUserLoggedIn = LogonServiceActive.Instance.AccessCode != null;
                _logger?.LogTiming("IsUserLoggedIn done at ", start);

                //
                // WORKAROUND: Verify the validity of the credential stored in IMAP to determine
                // if the user is still logged in or not.
                //
                var accessCode = LogonServiceActive.Instance.AccessCode;
                if (false == string.IsNullOrEmpty(accessCode))
                {
                    // Fetches a token with an empty requirement list. The result becomes the
                    // logged-in flag, and LastError is read straight afterwards.
                    isHpcUserLoggedIn = await LogonServiceActive.Instance.FetchToken(new List<TokenLifetimeRequirement>());
                    var lastErr = LogonServiceActive.Instance.LastError;
                    _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"IsHpcUserLoggedIn:{isHpcUserLoggedIn} LastError:{lastErr} hres:{lastErr?.HResult} msg:[{lastErr?.Message}]");

                    if (isHpcUserLoggedIn && false == string.IsNullOrEmpty(accessCode) && lastErr != null)
                    {
                        // A fetch that succeeded but left an error with this specific HResult
                        // counts as logged out and invalidated, but only when internet is
                        // confirmed. CheckForInternet can wait four seconds and shows or hides the
                        // no-internet modal as a side effect.
                        if (await CheckForInternet() && lastErr.HResult == -2146233088)
                        {
                            isHpcUserLoggedIn = false;
                            istokenWasInvalidated = true;
                        }
                    }

                    // A failed fetch with a stored code is marked invalidated only when LastError
                    // shows a tenancy session expiry. Any other error is treated as a plain
                    // logout.
                    if (false == isHpcUserLoggedIn && false == string.IsNullOrEmpty(accessCode))
                    {
                        _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"IsHpcUserLoggedIn:{isHpcUserLoggedIn} but accessToken is not Empty.");

                        if (LogonServiceActive.Instance.LastError != null)
                        {
                            if (IXVEVO.CoreVm.UserOrgHelper.IsSessionExpiredFromTenancy(LogonServiceActive.Instance.LastError, _logger))
                            {
                                istokenWasInvalidated = true;
                            }
                            else
                            {
                                _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"no SAZ090004 assume user logged out istokenWasInvalidated:{istokenWasInvalidated}");
                            }
                        }
                    }
                }
            }

            _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, () => $"check if  GrandfatheredInLegacyUser found");
            // The settings reconciliation needs _appSettings, which InitializeSettings sets
            // together with _helper. Without it only an error is logged, and the reported login
            // state keeps the token result.
            if (null != _appSettings)
            {
                var appUsageDataOptinSetting = await _helper.GetSetting("AppUsageDataOptin");
                _logger?.LogTiming("appUsageDataOptinSetting done at ", start);
                var isUserGrandfatheredInSetting = await _helper.GetSetting("GrandfatheredInLegacyUser");
                _logger?.LogTiming("isUserGrandfatheredInSetting done at ", start);

                // No grandfathered record but an opt-in record present: the computed legacy flag
                // is written. No opt-in record: legacy is forced to false and written, even if a
                // grandfathered record exists. Both records present: nothing is written.
                bool bwrite = false;
                if (null == isUserGrandfatheredInSetting && null != appUsageDataOptinSetting)
                {
                    bwrite = true;
                }
                else if (null == appUsageDataOptinSetting)
                {
                    isLegacyUser = false;
                    bwrite = true;
                    _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, "appUsageDataOptinSetting is null. So set LegacyUser as false");
                }

                if (bwrite)
                {
                    await _helper.WriteGrandfatheredInSetting(isLegacyUser);
                    _logger?.LogTiming("WriteGrandfatheredInSetting done at ", start);
                }

                // Three cases follow. Onboarding done without a login resets the setting to false.
                // Onboarding done with a login refreshes the user info. A login without onboarding
                // tries to recover the flag from the user's extended data. Neither flag set
                // changes nothing.
                isUserOnboardingDone = await _helper.IsUserOnboardingComplete();
                _logger?.LogTiming("IsUserOnboardingComplete done at:", start);
                //
                // WORKAROUND: There's possibility that the swagger login succeeds so we can retrieve a valid access token
                // while the oauth ext command login request fails. To avoid displaying "sign in with hpid" for the account
                // setting UI, we don't look at this flag in isolation but also if there's anL hpid user logged in or not.
                //
                if (isUserOnboardingDone && isHpcUserLoggedIn == false)
                {
                    _logger?.LogError($"IsUserOnboardingComplete but no login found so refreshCred failed");
                    // The stored UserOnboardingCompleted setting is overwritten with false, so a
                    // later read sees onboarding as incomplete until it is set again.
                    isUserOnboardingDone = false;
                    if (false == isUserOnboardingDone)
                    {
                        if (false == await _helper.SaveSetting("UserOnboardingCompleted", isUserOnboardingDone))
                        {
                            _logger?.LogError(() => $"Failed to save app settings for UserOnboardingCompleted ");
                        }
                    }
                }
                else if (isUserOnboardingDone && isHpcUserLoggedIn == true)
                {
                    //
                    // Get the latest information of the user.
                    //
                    if (null != _shellTitleBar)
                    {
                        // Runs only with a title bar. It awaits the refresh of the user info shown
                        // in the shell.
                        await _shellTitleBar.UpdateHpcUserInfo();
                        _logger?.LogTiming("UpdateHpcUserInfo done at:", start);
                    }
                }
                else if (false == isUserOnboardingDone && isHpcUserLoggedIn == true)
                {
                    _logger?.LogError($"IsUserOnboardingComplete is false but user is logged in");
                    if (false == string.IsNullOrWhiteSpace(LogonServiceActive.Instance?.UserExtendedData))
                    {
                        // The helper derives completion from the credential's extended data. Only
                        // a true result is saved, and false is only logged.
                        isUserOnboardingDone = _helper.UpdateFromExtendedDataInUserCred();
                        if (isUserOnboardingDone)
                        {
                            if (false == await _helper.SaveSetting("UserOnboardingCompleted", isUserOnboardingDone))
                            {
                                _logger?.LogError(() => $"Failed to save app settings for UserOnboardingCompleted ");
                            }
                        }
                        else
                        {
                            _logger?.LogError($"LogonServiceActive.Instance.UserExtendedData isUserOnboardingDone is empty or false");
                        }
                    }
                    else
                    {
                        _logger?.LogError($"LogonServiceActive.Instance.UserExtendedData is empty");
                    }
                }

                // For example, a valid login with incomplete onboarding reports IsHpcUserLoggedIn
                // as false.
                isHpcUserLoggedIn = isUserOnboardingDone;
            }
            else
            {
                _logger?.LogError($"_appSettings is null");
            }

            // All four callbacks are invoked in this order and must be non-null. A null one
            // throws, and the ones after it never run.
            returnIsLegacyUser.Invoke(isLegacyUser);
            returnIsHpcUserLoggedIn.Invoke(isHpcUserLoggedIn);
            returnIsUserOnboardingDone.Invoke(isUserOnboardingDone);
            returnTokenWasInvalidated.Invoke(istokenWasInvalidated);

            _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Verbose, () => $"IsHpcUserLoggedIn:{isHpcUserLoggedIn} IsLegacyUser:{isLegacyUser} IsUserOnboardingDone:{isUserOnboardingDone} tokenWasInvalidated:{istokenWasInvalidated}");
            _logger?.LogTiming("done at:", start);
            _logger?.LogExit();
        }

        /// <summary>
        /// Loads the stored usage opt-in and sets every other opt-in to true. It then sets the
        /// retargeted and upgrade flags, stores the content type and loads the matching page URL.
        /// </summary>
        public async Task InitializeAgreementsSettings(ContentType contentType)
        {
            _logger?.LogEnter("InitializeAgreementsSettings");


            // loads data setting permissions (AppUsageDataOptin), prepopulates IsAppUsageDataOptedIn 
            // with this.
            var appUsageDataOptinSetting = await _helper.GetAppUsageDataOptinSetting();
            // Only the exact text "True" (bool.TrueString) counts as opted in. A missing record,
            // "False" or lowercase "true" all give false.
            bool optin = appUsageDataOptinSetting != null ? appUsageDataOptinSetting.SettingValue == bool.TrueString : false;
            IsAppUsageDataOptedIn = optin;

            IsWebServicesOptedIn = true;
            IsPrinterRegistrationOptedIn = true;
            IsVirtualAlertsPromoOptedIn = true;
            IsPrinterTrackingOptedIn = true;

            IsInRetargetedOptinFlow = true;
            // The flag is set to true first, then replaced by the stored RetargetedOptinFlow
            // value.
            IsInRetargetedOptinFlow = await IsRetargeted();

            if (TypeOfUser == UserType.Retargeted && contentType == ContentType.WelcomeContent)
            {
                // Only logs. The flow carries on for a retargeted user on the welcome content.
                _logger?.LogError("user cannot come here if retargeted");
            }

            // sometimes we need this...
            if (TypeOfUser == UserType.AppUpgrade)
            {
                // On an upgrade, the stored FirstAppLaunchComplete setting is deleted.
                IsUpgrade = true;
                await _helper.DeleteSetting("FirstAppLaunchComplete");
            }
            else
            {
                IsUpgrade = false;
            }

            // Must be set before the load below, which branches on ContentType.
            ContentType = contentType;

            // load full welcome or settings page
            await LoadSettingsBasedOnContentType();
            _logger?.LogExit("InitializeAgreementsSettings");
        }

        /// <summary>
        /// Wraps the helper's save and logs a failure. The helper's result is returned unchanged.
        /// </summary>
        public async Task<bool> SetFirstLaunchComplete()
        {
            _logger?.LogEnter("SetFirstLaunchComplete");
            bool bSuccess = await _helper.SetFirstLaunchComplete();
            if (!bSuccess)
            {
                _logger?.LogError("AgreementsPageViewModel SetFirstLaunchComplete - Failed to save FirstLaunchComplete setting.");
            }
            _logger?.LogExit("SetFirstLaunchComplete");
            return bSuccess;
        }

        /// <summary>
        /// Only hides the unrecoverable-error modal; the no-internet modal is left as it is.
        /// </summary>
        public void ExitHandler()
        {
            _logger?.LogEnter();
            ShowUnrecoverableErrorModal = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// Builds the manage-privacy URL the same way as LoadPrinterPrivacySettingsUri, with the
        /// app instance id in place of the printer UUID. It returns null when the setting is
        /// missing or empty. Uri.EscapeDataString throws ArgumentNullException when _alpacaGuid is
        /// null.
        /// </summary>
        public async Task<string> LoadManagePrivacySettingsUri()
        {
            bool bSuccess = true;
            string Uri = null;

            string settingsFile = "HPPrinterControlSettings.xml";
            settingsFile = "HPSmartSettings.xml";

            string appUsageConsentUpdateUrlSetting = string.Empty;
            appUsageConsentUpdateUrlSetting = (await _appSettings.GetAppSetting(settingsFile, "AppUsageConsentUpdateUrlSetting"))?.SettingValue;
            if (string.IsNullOrEmpty(appUsageConsentUpdateUrlSetting))
            {
                _logger?.LogError(() => $"could not get setting AppUsageConsentUpdateUrlSetting");
                bSuccess = false;
            }

            if (bSuccess)
            {
                StringBuilder uriStr = new StringBuilder();
                uriStr.Append(Conventions.CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/')).Append(appUsageConsentUpdateUrlSetting).Append("?");
                uriStr.Append(System.Uri.EscapeDataString("appInstanceId") + "=").Append(System.Uri.EscapeDataString(_alpacaGuid)).Append("&");
                uriStr.Append(System.Uri.EscapeDataString("primaryButton") + "=").Append(System.Uri.EscapeDataString("hpsmart://continue")).Append("&");
                uriStr.Append(System.Uri.EscapeDataString("secondaryButton") + "=").Append(System.Uri.EscapeDataString("hpsmart://back"));
                Uri = uriStr.ToString();
            }
            _logger?.LogExit(() => "return URI: " + Uri);
            return Uri;
        }

        /// <summary>
        /// Retries the welcome flow after the no-internet screen, using the arguments
        /// ShowWelcomeContent saved. It returns the welcome URL when consent is needed and null
        /// when it goes home. It returns an empty string when still offline or when the consent
        /// check fails.
        /// </summary>
        public async Task<string> ContinueButtonHandler()
        {
            _logger?.LogEnter();
            string welcomeUrl = string.Empty;
            // Both modals are cleared first. CheckForInternet raises the no-internet modal again
            // if the connection is still down.
            ShowNoInternetConnectionModal = false;
            ShowUnrecoverableErrorModal = false;
            if (await CheckForInternet())
            {
                ShowNoInternetConnectionModal = false;
                // didn't want to download completely again, so we save these values and reuse them.
                // this will not cause us an increase in UI flicker since we are already showing the
                // no internet screen (which was delayed to hide flicker.)
                if (!_saveIsRetargeted || (_saveIsRetargeted && _saveIsUpgrading))
                {
                    bool showConsents = false;

                    string consentUrl = null;

                    // Uses the saved flags, not fresh ones. The consent URL reported here is not
                    // read afterwards in this method.
                    if (!await _consentsVm.ShouldShowConsents(_saveIsUpgrading, _saveIsRetargeted, (bool value) => { showConsents = value; },  (string value) => { consentUrl = value; }))
                    {
                        ShowUnrecoverableErrorModal = true;
                        // Its return value is ignored, and skipWelcome is false, so the error
                        // welcome screen is requested.
                        ShowErrorOnWelcomeScreen(_saveIsUpgrading, _saveIsRetargeted, false);
                    }
                    else
                    {
                        ShowUnrecoverableErrorModal = false;
                        if (showConsents)
                        {
                            // Loads the URL first, which also stores WelcomePageUrl and stamps
                            // LocalContext, then navigates with AppUpgrade or FreshInstall.
                            welcomeUrl = await LoadWelcomePageURL();

                            UserType type = UserType.Unknown;
                            if (_saveIsUpgrading)
                            {
                                type = UserType.AppUpgrade;
                            }
                            else
                            {
                                type = UserType.FreshInstall;
                            }
                            _shellTitleBar?.NavigateTo(PageId.Welcome, new PrinterControlContentArgs(
                                                                            launchFrom: null,
                                                                            contentType: ContentType.WelcomeContent,
                                                                            userType: type));
                        }
                        else
                        {
                            welcomeUrl = null;
                            // Goes home without a null check, so _shellTitleBar must already be
                            // set by InitializeSettings.
                            _shellTitleBar.GoHome();
                        }
                    }
                }
                else
                {
                    welcomeUrl = null;
                    _shellTitleBar.GoHome();
                }
            }
            else
            {
                ShowNoInternetConnectionModal = true;
            }

            _logger?.LogExit(() => "ContinueButtonHandler returns: " + welcomeUrl);

            return welcomeUrl;
        }

        public async Task NoInternetContinueButtonHandler()
        {
            // The no-internet modal is usually still up here, so the reload runs in slow mode and
            // waits two extra seconds.
            await LoadSettingsBasedOnContentType();
        }

        public void NoInternetBackButtonHandler()
        {
            // Hides the modal before navigating back, so the previous page does not open with it
            // still raised.
            ShowNoInternetConnectionModal = false;
            _shellTitleBar?.GoBack();
        }

        /// <summary>
        /// False without a helper. Otherwise it returns the helper's first-launch check for that
        /// version and upgrade state.
        /// </summary>
        public async Task<bool> CanContinueToHomePage(bool isUpgrading, string settingVersion)
        {
            if (_helper == null)
            {
                _logger?.LogError("Initialization not done, helper is null");
                return false;
            }

            return await _helper.IsFirstLaunchComplete(settingVersion, isUpgrading);
        }

        /// <summary>
        /// Like CanContinueToHomePage, but when first launch is incomplete it also stores the
        /// onboarding-needed flag: appUpgrade when upgrading, freshInstall otherwise. The
        /// first-launch flag is returned whether or not that save succeeded.
        /// </summary>
        public async Task<bool> IsFirstLaunchComplete(bool isUpgrading, string settingVersion)
        {
            if (_helper == null)
            {
                _logger?.LogError("Initialization not done, helper is null");
                return false;
            }
            bool firstLaunchCompleteFlag = await _helper.IsFirstLaunchComplete(settingVersion, isUpgrading);
            if (false == firstLaunchCompleteFlag)
            {
                bool returnValue = false;
                //
                // For the crash recovery scenario, we need to detect the situation  
                // Actually, we don't care ...
                //
                if (isUpgrading)
                {
                    returnValue = await _helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.appUpgrade);
                }
                else
                {
                    returnValue = await _helper.SaveOnboardingNeededFlag(OwsSetupOnboardingType.freshInstall);
                }

                if (false == returnValue)
                {
                    _logger?.LogError(() => $"could not save or overwrite isUpgrading:{isUpgrading} firstLaunchCompleteFlag:{firstLaunchCompleteFlag}");
                }
            }
            return firstLaunchCompleteFlag;
        }

        /// <summary>
        /// The CN region skips onboarding, with no navigation. Elsewhere, when the helper says
        /// onboarding is needed, the callback runs first and then the onboarding page opens,
        /// whatever type was reported, including unknown. The callback must be non-null.
        /// </summary>
        public async Task PerformOnboardingNeeded(Action<OwsSetupOnboardingType> returnOnboardingType)
        {
            if (_helper == null)
            {
                _logger?.LogError("Initialization not done, helper is null");
                return;
            }

            OwsSetupOnboardingType onbType = OwsSetupOnboardingType.unknown;
            if (_systemInfo.GetCurrentRegion() == "CN")
            {
                _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, "Skipping Value Prop for CN region");
            }
            else if (await _helper.IsOnboardingNeeded((v) => { onbType = v; }))
            {
                returnOnboardingType.Invoke(onbType);
                await NavigateToOwsUserOnboardingPage(OobeLaunchFrom.UserOnboardingLaunch.ToString(), _alpacaGuid, onbType);
            }
            else
            {
                _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "onboardingNeeded = false");
            }
        }

        /// <summary>
        /// True only when RetargetedOptinFlow is stored as exactly "True". It returns false without
        /// a helper.
        /// </summary>
        public async Task<bool> IsRetargeted()
        {
            bool retargeted = false;

            if (_helper == null)
            {
                _logger?.LogError("Initialization not done, helper is null");
                return false;
            }

            var retargetedVal = await _helper.GetSetting("RetargetedOptinFlow");

            if (retargetedVal != null && retargetedVal.SettingValue == bool.TrueString)
            {
                retargeted = true;
                _logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "Retargeted is true");
            }

            return retargeted;
        }

        /// <summary>
        /// Starts from ConsentsVm's consent URL when one is set. Otherwise it uses the base URI
        /// plus the AppUsageConsentUrlSetting path, and returns null when that path is empty. It
        /// then adds the app instance id and the continue callback. For example, consent URL "C"
        /// and guid "g1" give "C?appInstanceId=g1&amp;callback=…".
        /// </summary>
        public async Task<string> LoadWelcomePageURL()
        {
            _logger?.LogEnter("LoadWelcomePageURL");
            string result = null;

            string redirectAction = null;

            // is there was a new consents vm with a new consentsURL we should use that
            if (_consentsVm != null)
            {
                if (!string.IsNullOrEmpty(_consentsVm.ConsentsUrl))
                {
                    redirectAction = _consentsVm.ConsentsUrl;
                    if (string.IsNullOrEmpty(redirectAction))
                    {
                        _logger?.LogError($"ConsentsUrl is null, this is a problem");
                        return null;
                    }
                }
                else
                {
                    //this is a fall back in case the server doesn't provide us results.
                    string consentPageUrl = await _helper.GetSettingAsString("AppUsageConsentUrlSetting");
                    // The concatenation runs before the emptiness check. An empty path returns
                    // null before the concatenated value is used.
                    redirectAction = Conventions.CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/') + consentPageUrl;
                    if (string.IsNullOrEmpty(consentPageUrl))
                    {
                        _logger?.LogError($"AppUsageConsentUrlSetting is null, this is a problem");
                        return null;
                    }
                }
            }
            else
            {
                string consentPageUrl = await _helper.GetSettingAsString("AppUsageConsentUrlSetting");
                redirectAction = Conventions.CommonConventionsPerServer.Singleton.HPC3_BASE_URI.TrimEnd('/') + consentPageUrl;
                if (string.IsNullOrEmpty(consentPageUrl))
                {
                    _logger?.LogError($"AppUsageConsentUrlSetting is null, this is a problem");
                    return null;
                }
            }

            // Only logged. Uri.EscapeDataString below throws ArgumentNullException for a null
            // guid, and an empty guid leaves appInstanceId without a value.
            if (string.IsNullOrEmpty(_alpacaGuid))
            {
                _logger?.LogError("Alpaca GUID is null, this is a problem");
            }

            if (!LocalContext.ContainsKey("Load_WelcomePageUrl"))
            {
                LocalContext.Add("Load_WelcomePageUrl", DateTime.Now.ToString("O"));
            }
            else
            {
                LocalContext["Load_WelcomePageUrl"] = DateTime.Now.ToString("O");
            }

            var uriStr = new StringBuilder();
            uriStr.Append(redirectAction).Append("?");
            uriStr.Append(Uri.EscapeDataString("appInstanceId") + "=").Append(Uri.EscapeDataString(_alpacaGuid)).Append("&");
            uriStr.Append(Uri.EscapeDataString("callback") + "=").Append(Uri.EscapeDataString("hpsmart://continue"));
            result = uriStr.ToString();

            _logger?.LogExit(() => "LoadWelcomePageURL. Return result = " + result);
            // Stored on the bound property as well as returned. LoadSettingsBasedOnContentType
            // assigns the same value again.
            WelcomePageUrl = result;
            return result;
        }

        /// <summary>
        /// Fills the delete-account format string with the lower-cased region as argument 0 and the
        /// lower-cased language as argument 1. For example, "US" and "EN" become "us" and "en".
        /// There is no await, so it completes synchronously.
        /// </summary>
        public async Task<string> LoadDeleteAccountPageUrl()
        {
            _logger?.LogEnter("LoadDeleteAccountPageUrl");
            string Uri = null;
            // updating to handle all countries
            Uri = string.Format(CommonConventionsPerServer.Singleton.HPC3_DELETE_ACCOUNT_BASE_URL, _systemInfo.GetCurrentRegion().ToLower(), _systemInfo.GetCurrentLanguage().ToLower());
            DeleteAccountUrl = Uri;
            return Uri;
        }




        #endregion Actions to execute on UI switch

        #region internal use functions. so that we can wrap this info all in Linq in one place. maybe.

        /// <summary>
        /// Hides the unrecoverable modal, then checks once and, if offline, waits 4000 ms and
        /// checks again. The second result decides the no-internet modal, so the worst case takes
        /// about four seconds. With a null connection helper it returns false without touching the
        /// modal or CheckingInternet.
        /// </summary>
        async Task<bool> CheckForInternet()
        {
            _logger?.LogEnter();
            bool connected = false;
            // hide unrecoverable model it can mask the internet modal and looks odd.
            if (ShowUnrecoverableErrorModal)
            {
                ShowUnrecoverableErrorModal = false;
            }
            if (_connectionHelper != null)
            {
                // Stays true for the whole wait so the UI can show that a check is running; every
                // branch below clears it.
                CheckingInternet = true;
                if (_connectionHelper.IsInternetAvailable(""))
                {
                    CheckingInternet = false;
                    ShowNoInternetConnectionModal = false;
                    connected = true;
                }
                else
                {
                    // wait a few seconds  because often the problem is he app has slept beyond the timeout and networking is cleaning up,
                    // or networking is being initialized still
                    await Task.Delay(4000);
                    if (_connectionHelper.IsInternetAvailable(""))
                    {
                        CheckingInternet = false;
                        ShowNoInternetConnectionModal = false;
                        connected = true;
                    }
                    else
                    {
                        CheckingInternet = false;
                        ShowNoInternetConnectionModal = true;
                        connected = false;
                    }
                }
            }
            _logger?.LogExit();
            return connected;
        }

        /// <summary>
        /// Sends a LaunchOws timing event when a tracker exists, clearing the tracker context
        /// before and after. It then requests navigation to the OOBE initialize page, passing the
        /// settings, alpaca id and onboarding type, and allowing an OWS session to be created.
        /// </summary>
        async Task NavigateToOwsUserOnboardingPage(string launchFrom, string alpacaId, OwsSetupOnboardingType onboardingType)
        {
            _logger?.LogEnter(() => $"CurrentPage:{_shellTitleBar?.CurrentNavPageId} launchFrom:{launchFrom} alpacaId:{alpacaId} onboardingType:{onboardingType}");

            if (TrackerSingleton.Instance != null)
            {
                TrackerSingleton.Instance.LocalContext.Clear();
                TrackerSingleton.Instance.LocalContext["Call"] = DateTime.Now.ToString("O");
                TrackerSingleton.Instance.LocalContext["OnBoardingType"] = $"{onboardingType}";
                await TrackerSingleton.SendTimingData(
                    TrackerSingleton.Instance.AppFlow, "", "WelcomePage", "LaunchOws",
                    TrackerSingleton.Instance.LocalContext, TrackerSingleton.Instance.AppDeviceModelName, _logger);
                TrackerSingleton.Instance.LocalContext.Clear();
            }

            OobeExtCommandEventArgs eventArgs = new OobeExtCommandEventArgs()
            {
                CanCreateOwsSession = true,
                AppSettings = _appSettings
            };

            eventArgs.LaunchFrom = OobeLaunchFrom.UserOnboardingLaunch.ToString();
            eventArgs.AlpacaId = alpacaId;
            eventArgs.onBoardingType = onboardingType;

            _shellTitleBar?.NavigateTo(PageId.OobeInitialize, eventArgs);

            // The one-millisecond delay makes the method yield once after the navigation request.
            await Task.Delay(1);

            _logger?.LogExit();
        }

        /// <summary>
        /// When the no-internet modal is already up, it waits two seconds before checking again. It
        /// shows WaitingForData, checks the connection once, and loads the URL for the current
        /// ContentType only when online. WaitingForData is cleared on every path.
        /// </summary>
        async Task LoadSettingsBasedOnContentType() // in iOS they do not load the peptostatementuri and notreally have settings pages.
        {
            _logger?.LogEnter(() => $"ContentType:{this.ContentType}");

            bool slowMode = false;
            // if we are displaying no internet we are probably just finished waiting for internet,
            // so display this screen WaitingforData, and wait for internet again before continuing, then clear the No Internet Modal
            if (ShowNoInternetConnectionModal)
            {
                // so if no internet is already being displayed we are probably repeating this call to give it more time for internet to connect
                slowMode = true;
            }

            ShowNoInternetConnectionModal = false;
            WaitingForData = true;
            if (slowMode)
            {
                await Task.Delay(2000);
            }

            if (_connectionHelper != null && _connectionHelper.IsInternetAvailable(""))
            {
                //
                // We already waited at this stage.
                //
                ShowNoInternetConnectionModal = false;
            }
            else
            {

                // When offline in one of the three web views, the software back button is shown so
                // the user can leave the no-internet screen.
                if (ContentType == ContentType.PrinterSettingsWv || ContentType == ContentType.ManageSettingsWv || ContentType == ContentType.DeleteAccountWv)
                {
                    _shellTitleBar.HideSwBackButton(false);
                }
                ShowNoInternetConnectionModal = true;
            }
            if (false == ShowNoInternetConnectionModal)
            {
                //
                // If we'd got to loading web pages to display, internet was available so l
                // load everything that we need from server.
                //
                if (ContentType == ContentType.WelcomeContent)
                {
                    var welcomePageUrl = await LoadWelcomePageURL();
                    WelcomePageUrl = welcomePageUrl;

                }
                else if (ContentType == ContentType.PrinterSettingsWv)
                {
                    String uuid = string.Empty;
                    var currentDevice = _deviceManager.SelectedItem;
                    if (null != currentDevice && false == string.IsNullOrEmpty(currentDevice.Uuid))
                    {

                        // For example, "urn:uuid:1234" becomes "1234". A UUID without these
                        // prefixes is passed through unchanged.
                        uuid = currentDevice.Uuid.Replace("urn:", "").Replace("uuid:", "");
                        var printerPrivacyUrl = await LoadPrinterPrivacySettingsUri(uuid);

                        PrinterPrivacyUrl = printerPrivacyUrl;
                        if (!string.IsNullOrEmpty(PrinterPrivacyUrl))
                        {
                            // The back button is hidden only when a URL loaded. The page itself
                            // offers back through its secondary button callback.
                            _shellTitleBar.HideSwBackButton(true);
                        }
                        else
                        {
                            _logger?.LogError("PrinterPrivacyUrl is empty");
                        }
                    }
                    else
                    {
                        _logger?.LogError("currentDevice is null or uuid is empty");
                    }
                }
                else if (ContentType == ContentType.ManageSettingsWv)
                {
                    var LoadManagePrivacyUrl = await LoadManagePrivacySettingsUri();
                    ManagePrivacyUrl = LoadManagePrivacyUrl;
                    // if we can't determine uri successfully we don't want the user to see a page with no back button
                    if (!string.IsNullOrEmpty(ManagePrivacyUrl))
                    {
                        _shellTitleBar.HideSwBackButton(true);
                    }
                    else
                    {
                        _logger?.LogError("ManagePrivacyUrl is empty");
                    }
                }
                else if (ContentType == ContentType.DeleteAccountWv)
                {
                    // Unlike the other web views, the delete-account page leaves the back button
                    // as it is.
                    var LoadDeleteAccountUri = await LoadDeleteAccountPageUrl();
                    DeleteAccountUrl = LoadDeleteAccountUri;
                }
            }
            WaitingForData = false;

            _logger?.LogExit();
        }

        /// <summary>
        /// Builds the PDSMQ local settings path under LocalApplicationData. Only when that file
        /// exists does it delete it and then the helper's settings file. Any exception from either
        /// step is caught and ignored.
        /// </summary>
        async Task RefreshAlpacaGuidIfNecessary()
        {
            _logger?.LogEnter();
            //
            // UX NOTE: We need to update the alpaca guid here due to the complexity of 
            // including the new alpca guid from Launched webpage
            //

            string pdsmqSettingsFile = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "IXVEVO", "PDSMQ", "PdsmqLocalSettings.xml");

            //
            // When we alter delete account website inputs, we need to recreate the PDSMQ
            //
            try
            {
                if (System.IO.File.Exists(pdsmqSettingsFile))
                {
                    System.IO.File.Delete(pdsmqSettingsFile);
                    await _helper.DeleteSettingsFile();
                }
            }
            catch (Exception ex)
            {
                // Nothing to do
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// Derives a feature-context key from region and guid and sends it only when it differs
        /// from the last key sent. Nothing happens when developer settings are missing, the guid is
        /// empty or systemInfo is null; the key then stays null in the exit log.
        /// </summary>
        public static async Task UpdateLaunchDarklyContext(IXVEVO.Jarvis.SysUtils.ISystemInfo systemInfo, string alpacaGuid, IXVEVO.Jarvis.Logger.ILogHelper logger)
        {
            logger?.LogEnter();

            var devSettings = IXVEVO.Jarvis.DevSettings.DeveloperSettings.Default;

            string key = null;
            if (null != devSettings && false == string.IsNullOrEmpty(alpacaGuid) && null != systemInfo)
            {
                //
                // Determine the Sharded Percentage for LaunchDarkly
                //
                var lang = systemInfo.GetCurrentRegion();
                var stack = string.Empty;
                // Maps the guid's first two hex digits onto 0–99. For example, "40" gives
                // 64*100/256 = 25 and "ff" gives 25500/256 = 99. A guid shorter than two
                // characters, or one starting with non-hex characters, makes Substring or Convert
                // throw.
                int pct = (Convert.ToInt32(alpacaGuid.Substring(0, 2), 16) * 100) / 256;
                // The stack part is always empty, so region "US" with bucket 25 gives "US;;25".
                key = string.Format("{0};{1};{2}", lang, stack, pct);
                if (key != _saveLdKey)
                {
                    // The static key is updated before the await, so a concurrent call with the
                    // same key skips its own update.
                    _saveLdKey = key;
                    //
                    // During initialization account for a change in Desired Stack.
                    // Otherwise, use this code during a transition from CONNECTED to
                    // RESOLVED.
                    //
                    await devSettings.UpdateCloudFeatureContext(key, null);
                }
                else
                {
                    logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Debug, "key is same not updating LD");
                }
            }

            logger?.LogExit(() => $"STACK:{devSettings?.StackSetting} :{key}");
        }
        #endregion
    }
}
