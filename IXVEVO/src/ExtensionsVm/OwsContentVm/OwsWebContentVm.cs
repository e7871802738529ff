/*
 * Holds the bindable state behind a web-hosted printer setup flow and connects it to an OWS
 * communication library, device authentication dialogs and the shell title bar. The constructor
 * checks the required services, builds the EXIT and ACTION command sets, hands the ACTION set to
 * the OWS library and loads localized spinner strings. Property setters carry most of the logic:
 * showing or hiding the web frame or login value proposition reconfigures the title bar and moves
 * CurrentState, and ending a user session clears every stored session id and URL. Each state
 * change is recorded in CumulativeStateString. Setting DoExitCommands to true runs the exit
 * activities synchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using Foundation;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.WebView;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.Ows;
using IXVEVO.ExtensionViewModels.CommonUi;
using Newtonsoft.Json.Linq;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.EncryptService;
using IXVEVO.SetupUtils;
using IXVEVO.SetupUtils.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// CurrentState appends to this only when the state really changes, writing each name
        /// followed by a comma. For example, moving to GetSetupCommands and then to Finished adds
        /// "GetSetupCommands,Finished,". The text is never cleared here.
        /// </summary>
        public StringBuilder CumulativeStateString { get; } = new StringBuilder();
        private int _saveStopId = -1;

        /// <summary>
        /// The property has no setter, so callers can change the list's contents but cannot replace
        /// the list itself.
        /// </summary>
        public List<OwsEvent> EventsInSessionCreation { get; } =new List<OwsEvent>();
        private IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private IOwsCommunication _owsLib;
        private IHPSystemUtilities _hpSystemUtilities;
        private IAppSettings _appSettings;
        private ILogHelper _logger;
        private IDeveloperSettings _developerSettings;
        private IHPLauncher _launcher;
        private bool _useBrowserAuthenticator;
        private EncryptSwaggerClient _encryptSwaggerClient;
        private ILogonService _logonService;
        private bool _waitingForData;


        /// <summary>
        /// Only logger, deviceManager, launcher, appSettings and hpSystemUtilities are checked for
        /// null; owsComm and developerSettings may be null. LogEnter uses a null-conditional call
        /// because it runs before the logger is checked. WaitingForData is set before any check, so
        /// a change notification is raised even if the constructor then throws.
        /// </summary>
        public OwsWebContentVm(IDeviceManager deviceManager, IHPLauncher launcher, IAppSettings appSettings, IHPSystemUtilities hpSystemUtilities, IOwsCommunication owsComm, ILogHelper logger, IDeveloperSettings developerSettings = null)
        {
            logger?.LogEnter("");
            WaitingForData = true;
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));
            if (launcher == null)
                throw new ArgumentNullException(nameof(launcher));
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));
            if (hpSystemUtilities == null)
                throw new ArgumentNullException(nameof(hpSystemUtilities));

            _deviceManager = deviceManager;
            _owsLib = owsComm;
            _logger = logger;
            // This resource instance supplies the localized spinner and printer-list strings read
            // at the end of the constructor.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.WillowSmartApp);
            _developerSettings = developerSettings;
            _launcher = launcher;

            _appSettings = appSettings;
            _hpSystemUtilities = hpSystemUtilities;
            _logonService = _owsLib?.LogonService;
            // The two command sets differ only in their label. Only the ACTION set is passed to
            // the OWS library, and only when that library exists.
            _exitActionCommands = new ActionCommands(logger, "EXIT");
            _actionCommands = new ActionCommands(logger, "ACTION");
            if (_owsLib != null)
            {
                _owsLib.SaveActionCommands = _actionCommands;
            }
            // When SystemInfo is null, _platform keeps the enum's default value.
            if (_hpSystemUtilities.SystemInfo != null)
            {
                _platform = _hpSystemUtilities.SystemInfo.GetPlatform();
            }
            _appSettingsFileName = "HPSmartSettings.xml";
            // The short version string comes from the main bundle's Info dictionary and is passed
            // to ContentCommonHelper with the settings file name.
            _appVersion = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
            if (_appSettings != null)
            {
                CommonHelper = new ContentCommonHelper(_appSettings, _appVersion, _logger);
                CommonHelper.AppSettingsXml = _appSettingsFileName;
            }


            // UserOrgs is set up once per process, and only when the OWS library supplied a logon
            // service. Without one it stays uninitialized.
            if (UserOrgs.Initialized == false && _logonService != null)
            {
                UserOrgs.Initialize(_logonService, _developerSettings, Logger);
            }
            // Removing the handler before adding it keeps a single subscription from this
            // instance, even if this code runs more than once for it.
            DeviceAuthentication.PropertyChanged -= DeviceAuthentication_PropertyChanged;
            DeviceAuthentication.PropertyChanged += DeviceAuthentication_PropertyChanged;


            // These strings are read once here. ChangeSpinnerText later shows them for spinner id
            // 2.
            _do2gettingReady = _resourceInstance.GetString("ConnectToOwsSpinner2/Text");
            _uo2gettingInfo = _resourceInstance.GetString("UserOnboardingSpinner2/Text");

            _myPrinters = _resourceInstance.GetString("MyPrinters/Text");

            // With this flag true, CancelButtonHandler resets the title bar whether or not the
            // login value proposition is showing.
            _useBrowserAuthenticator = true;

            _logger.LogExit($"_do2gettingReady:{_do2gettingReady}, _uo2gettingInfo:{_uo2gettingInfo}; _myPrinters:{_myPrinters}");
        }

        /// <summary>
        /// Only changes to IsAnyDialogShowing are forwarded, so the authentication page handler
        /// runs each time a dialog appears or disappears.
        /// </summary>
        private void DeviceAuthentication_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceAuthentication.IsAnyDialogShowing))
            {
                CurrentAuthenticationUiPageChangedHandler();
            }
        }

        #region public var
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool WaitingForData
        {
            get => _waitingForData;
            set
            {
                _waitingForData = value;
                OnPropertyChanged(nameof(WaitingForData));
            }
        }
        public SmartAppDeviceDataContract CurrentDevice { get; set; }
        public IConnectionHelper ConnectionHelper { get; set; }
        /// <summary>
        /// Nothing happens when the value is unchanged. Switching to false clears the session id,
        /// URL and back id, the public UserSessionUrl and UserUrlForPatch, and the OWS library's
        /// UserSessionUrl, so no later request can reuse the ended session. Switching to true only
        /// logs.
        /// </summary>
        public bool IsUserSession
        {
            get => _isUserSession;
            set
            {
                if (_isUserSession != value)
                {
                    if (value == true)
                    {
                        _logger?.LogInfo("starting user session");
                    }
                    else
                    {
                        _logger?.LogInfo("ending user session, clearing usersession");
                    }
                    _isUserSession = value;
                    if (_isUserSession == false)
                    {
                        if (_owsLib != null)
                        {
                            _owsLib.UserSessionUrl = null;
                        }
                        _userSessionId = null;
                        _userSessionUrl = null;
                        _userSessionBackId = null;
                        UserSessionUrl = null;
                        UserUrlForPatch = null;
                    }
                }
            }
        }
        public ISetupUtils SetupUtils { get; set; }
        public ILogHelper Logger => _logger;
        public HpBootstrapVm BootstrapJweb { get; set; }
        public Dictionary<string, bool> PostOwsActivities { get; set; }

        /// <summary>
        /// The setter is private, so only this class moves the state. A repeated value is ignored,
        /// which keeps _previousState pointing at a different state and prevents consecutive
        /// duplicates in the cumulative string.
        /// </summary>
        public OobeOwsState CurrentState
        {
            get => _currentState;
            private set
            {
                if (_currentState != value)
                {
                    _previousState = _currentState;
                    _currentState = value;
                    CumulativeStateString.Append(value.ToString()+",");
                    _logger?.LogInfo($"CurrentState is {_currentState} and Cumulative is {CumulativeStateString}");
                }
            }
        }

        public bool IsFlowCancelled { get; set; }


        public bool ExitOobeSetup { get; set; }

        public bool IsPostOobe { get; set; }

        public ContentCommonHelper CommonHelper { get; set; }

        public bool AppPrivacyNoticeAccepted { get; set; }

        /// <summary>
        /// PropertyChanged is raised even when the URI is unchanged, so bound views are notified
        /// again for the same address. The duplicate is only logged.
        /// </summary>
        public string NavigateUri
        {
            get { return _navigateText; }
            set
            {
                if (_navigateText != value)
                {
                    _navigateText = value;
                }
                else
                {
                    _logger?.LogInfo($"avoid dup {value}");
                }
                OnPropertyChanged(nameof(NavigateUri));
            }
        }

        /// <summary>
        /// spinner-ID: used with IsSpinner=True
        /// state 1  = OWS is idle
        /// States 2 = inside OWS getting Commands, performing commands with OWS
        /// </summary>
        public int SpinnerId { get; set; }

        private string _spinnerText;

        /// <summary>
        /// Raises a change notification on every assignment, including assignment of the same text.
        /// </summary>
        public string SpinnerText
        {
            get { return _spinnerText; }
            set
            {
                _spinnerText = value;
                OnPropertyChanged(nameof(SpinnerText));
            }
        }

        private string _screenDetails;
        public string ScreenDetails
        {
            get { return _screenDetails;}
            set { SetProperty(ref _screenDetails, value); }
        }

        private bool _showScreenDetails;

        public bool ShowScreenDetails
        {
            get => _showScreenDetails;
            set
            {
                SetProperty(ref _showScreenDetails, value);
            }
        }

        /// <summary>
        /// Acts only on a real change, and notifies both ShowWebFrame and WebViewHeight, because
        /// the height depends on this flag. Showing the frame sets CurrentState to GetSetupCommands
        /// in every case. Hiding it resets the title bar and sets Finished, except during
        /// InFwUpdate, where the firmware update screen must stay in place.
        /// </summary>
        public bool ShowWebFrame
        {
            get => _showWebFrame;
            set
            {
                if (_showWebFrame != value)
                {
                    _logger?.LogInfo($"ShowWebFrame changed old:{_showWebFrame} new {value}");
                    _showWebFrame = value;
                    OnPropertyChanged(nameof(ShowWebFrame));
                    OnPropertyChanged("WebViewHeight");
                    if (_showWebFrame)
                    {
                        if (!IsPostOobe)
                        {
                            // The condition means "not a CDM printer with an authentication dialog
                            // open". In that case the title bar is left for the dialog.
                            if (!IsCdmPrinter || IsCdmPrinter && !IsAuthenticationDialogShowing)
                            {
                                if (ShellTitleBar != null)
                                {
                                    // In a user session the last argument is false. Otherwise the
                                    // cancel title is cleared and the last argument is true.
                                    if (IsUserSession)
                                    {
                                        ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
                                    }
                                    else
                                    {
                                        ShellTitleBar.CancelButtonTitle = string.Empty;
                                        ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
                                    }
                                }
                            }
                        }
                        CurrentState = OobeOwsState.GetSetupCommands;
                    }
                    else
                    {
                        ShellTitleBar?.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
                        //if entering fw update, fw update may show its own screen and this needs to stay put
                        if (CurrentState != OobeOwsState.InFwUpdate)
                        { 
                            CurrentState = OobeOwsState.Finished;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ShellTitleBar is used without a null check, so this handler must run only once a title
        /// bar has been assigned.
        /// </summary>
        private void CancelButtonHandler()
        {
            if (_useBrowserAuthenticator || ShowLoginValueProp)
            {
                ShowLoginValueProp = false;
                ShellTitleBar.CancelButtonTitle = String.Empty;
                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
            }
        }



        private bool _showLoginValueProp;

        /// <summary>
        /// Acts only on a real change. Both branches apply the same user-session and title bar
        /// choice, but showing also skips the title bar while a CDM printer's authentication dialog
        /// is open. Hiding does not skip it.
        /// </summary>
        public bool ShowLoginValueProp
        {
            get => _showLoginValueProp;
            set
            {
                if (_showLoginValueProp != value)
                {
                    _logger?.LogInfo($"ShowLoginValueProp changed old:{_showLoginValueProp} new:{value}");
                    _showLoginValueProp = value;
                    OnPropertyChanged(nameof(ShowLoginValueProp));
                    if (_showLoginValueProp)
                    {
                        if (ShellTitleBar != null && (!IsCdmPrinter || IsCdmPrinter && !IsAuthenticationDialogShowing))
                        {
                            if (IsUserSession)
                            {
                                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
                            }
                            else
                            {
                                ShellTitleBar.CancelButtonTitle = string.Empty;
                                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
                            }
                        }
                    }
                    else
                    {
                        if (ShellTitleBar != null)
                        {
                            if (IsUserSession)
                            {
                                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
                            }
                            else
                            {
                                ShellTitleBar.CancelButtonTitle = string.Empty;
                                ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies only when the URI actually changes, unlike NavigateUri.
        /// </summary>
        public string ValuePropWebUri
        {
            get => _valuePropWebUri;
            set
            {
                if (_valuePropWebUri != value)
                {
                    _valuePropWebUri = value;
                    OnPropertyChanged(nameof(ValuePropWebUri));
                }
            }
        }

        private bool _showWebFrame;
        private bool _doExitCommands;

        private HP_Platform _platform;
        private string _valuePropWebUri;
        private bool _owsSetupCompleted;

        /// <summary>
        /// Notifies on every assignment, as do DisplayOrgSelector and OrgsList.
        /// </summary>
        public bool CheckOrgSelector
        {
            get => _checkOrgSelector;
            set
            {
                _checkOrgSelector = value;
                OnPropertyChanged(nameof(CheckOrgSelector));
            }
        }

        public bool DisplayOrgSelector
        {
            get => _displayOrgSelector;
            set
            {
                _displayOrgSelector = value;
                OnPropertyChanged(nameof(DisplayOrgSelector));
            }
        }

        public ObservableCollection<UserOrg> OrgsList
        {
            get => _orgsList;
            set
            {
                _orgsList = value;
                OnPropertyChanged(nameof(OrgsList));
            }
        }

        /// <summary>
        /// OwsSetupCompleted and SkipInvitePrint are plain flags that raise no change notification,
        /// so bindings will not see updates to them.
        /// </summary>
        public bool OwsSetupCompleted
        {
            get => _owsSetupCompleted;
            set => _owsSetupCompleted = value;
        }

        public bool SkipInvitePrint
        {
            get => _skipInvitePrint;
            set => _skipInvitePrint = value;
        }
        public Setting PrinterRegistrationOptinSetting { get; set; }
        public Setting WebServicesOptinSetting { get; set; }
        public Setting VirtualAlertsPromoOptinSetting { get; set; }
        public Setting AppUsageDataOptinSetting { get; set; }
        public Setting PrinterBasedUsageTrackingOptinSetting { get; set; }
        public PasswordStatusEnum PrinterEWSPassword { get; set; }
        public bool IsUserOnboardingComplete { get; set; }

        private bool _skipInvitePrint;

        // Method to help with logging OwsEvent details.
        public string GetOwsEventString(OwsEvent ev)
        {
            string result = string.Empty;
            if (ev != null)
            {
                string headersAsText = null;
                if (ev.ResponseHeaders != null && ev.ResponseHeaders.Count() > 0)
                {
                    headersAsText = string.Join(",", ev.ResponseHeaders.Select(x => x.Key + "=" + x.Value));
                }

                result = $"{ev.Protocol} {ev.Method} {ev.Path} desc:{ev.Description} status:({ev.ResponseCode} hdrs:{headersAsText}) content:{ev.ResponsePayload} details:{ev.Details}";
            }
            _logger?.LogVerbose($"return {result}");
            return result;
        }

        /// <summary>
        /// Logs only on an actual change but stores the value every time. No change notification is
        /// raised.
        /// </summary>
        public bool LoadJWeb
        {
            get
            {
                return _loadJweb;
            }
            set
            {
                if (value != _loadJweb)
                {
                    _logger?.LogInfo($"LoadJWeb changed from {_loadJweb} to {value}");
                }
                _loadJweb = value;
            }
        }

        public List<string> SupportedCountries { get; set; }
        public List<string> SupportedLanguages { get; set; }
        public ILogonService LogonService => _logonService;
        /// <summary>
        /// Read live from DeviceAuthentication on each access, not cached, so title bar decisions
        /// use the dialog state at that moment.
        /// </summary>
        public bool IsAuthenticationDialogShowing => DeviceAuthentication.IsAnyDialogShowing;

        private JToken _dummyProdConfigDyn;

        private JToken _dummyCdmClaimPostcard;
        private JToken _dummyFingerprint;



        public JObject OnboardingStageServiceResult { get; set; }
        public bool UsingODFlow { get; set; }

        public bool IsPhone { get; set; }
        public bool IsGettingCommands { get; set; }
        public bool IsEnablingWebservices { get; set; }
        public string FirstPrintUrl { get; set; }
        public string UserUrlForPatch { get; set; }
        public string UserSessionUrl { get; set; }

        /// <summary>
        /// Only true has an effect; setting false is ignored. While the exit activities run, the
        /// backing flag is true, so a nested set to true is skipped instead of starting them again.
        /// The flag goes back to false once PerformExitActivities returns, so the getter reports
        /// true only during the run. Screen detail markers are posted to the UI thread before and
        /// after the run when details are shown.
        /// </summary>
        public bool DoExitCommands
        {
            get => _doExitCommands;
            set
            {
                if (value)
                {
                    if (_doExitCommands != value)
                    {
                        _doExitCommands = true;
                        if (ShowScreenDetails)
                        {
                            AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:Start_PerformExitActivities");
                        }

                        PerformExitActivities(null, null);
                        if (ShowScreenDetails)
                        {
                            AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:End_PerformExitActivities");
                        }

                        _doExitCommands = false;
                    }
                }
            }
        }

        public IShellTitleBar ShellTitleBar { get; set; }
        public bool UseCreateFlow { get; private set; }
        public bool IsCdmPrinter { get; private set; }
        public bool IsCdmCloudServicePrinter { get; private set; }


        public bool IsGen2orUcdePrinter { get; private set; }

        public OobeExtCommandEventArgs OobeArgs { get; internal set; }

        #endregion public var

        /// <summary>
        /// In the post-setup phase the text is cleared and SpinnerId is left unchanged. Otherwise
        /// id 1 and id 3 clear the text, and id 2 picks the user-onboarding string or the connect
        /// string by type. For example, id 2 with a type other than userOnboarding shows the
        /// connect text. Any other id leaves the text as it was but still updates SpinnerId.
        /// </summary>
        public void ChangeSpinnerText(int spinnerId, SpinnerType spinnerType)
        {
            _logger?.LogEnter($"ChangeSpinnerText id:{spinnerId} type:{spinnerType}");
            if (IsPostOobe)
            {
                SpinnerText = string.Empty;
            }
            else
            {
                if (spinnerType == SpinnerType.userOnboarding)
                {
                    if (spinnerId == 1)
                    {
                        SpinnerText = string.Empty;
                    }
                    else if (spinnerId == 2)
                    {
                        SpinnerText = _uo2gettingInfo;
                    }
                }
                else
                {
                    if (spinnerId == 1)
                    {
                        SpinnerText = string.Empty;
                    }
                    else if (spinnerId == 2)
                    {
                        SpinnerText = _do2gettingReady;
                    }
                }
                if (spinnerId == 3)
                {
                    SpinnerText = string.Empty;
                }
                SpinnerId = spinnerId;
            }
            _logger?.LogExit($"ChangeSpinnerText text:{SpinnerText}");
        }

        #region private var
        private string _lastProductStatusAsText = string.Empty;
        private string _lastOobeStatusAsText = string.Empty;
        private string _navigateText;
        private string _deviceFirmwareVersion = "";

        private OwsSessionData _sessionData;
        private OwsUserSessionData _userSessionData;
        private string _id;
        private string _installSessionBackId;
        private string _sessionUrl;
        private string _userSessionId;
        private string _userSessionUrl;
        private string _userSessionBackId;

        private bool _isUserSession;


        private Timer _getActionsTimer;
        private Timer _stopTimer;
        private IActionCommands _actionCommands;
        private IActionCommands _exitActionCommands;
        private bool _noRemainingActions;
        private TimerCallback _timerDelegate;
        private TimerCallback _stoptimerDelegate;
        /// <summary>
        /// Static, so this count is shared by every instance of the class, not kept per view model.
        /// </summary>
        private static int _timerCount;
        private DateTime _deviceFirmwareDate;
        private bool _gen2FirmwareUpdateInitSuccess;
        private bool _isSetOobeConfigAppInfoNeeded;
        private string _appSettingsFileName;
        private string _appVersion;
        /// <summary>
        /// Starts open (true). The other flags in this region start false.
        /// </summary>
        private bool _valve = true;
        private bool _timeStampSet;

     
        private string _do2gettingReady;
        private string _uo2gettingInfo;
        private string _myPrinters;

        private bool _checkOrgSelector;
        private bool _displayOrgSelector;
        private OwsAction _owsAction;
      
        private bool _fromUserSession;
        private CompletionCodeEnum _result;
        private string _oobeShowPage;
        private int _setStatusCode;
        private string _loggedInUserId;
        private ObservableCollection<UserOrg> _orgsList;
        private bool _isDataValveError;
        private bool _loadJweb;
        /// <summary>
        /// CurrentState writes _currentState and _previousState together, so _previousState holds
        /// the last distinct state that was left.
        /// </summary>
        private OobeOwsState _currentState;
        private OobeOwsState _previousState;
        #endregion private var

        private string _platformIdentifier;
        private string _plsPlatform;

        private ServicesDiscovery _cdmObject;
    }
}
