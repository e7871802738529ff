/*
 * Runs the onboarding web-session step of printer setup and moves the setup flow on from its
 * result. FirstTimeInit must run first: it stores the launch arguments, the shared setup helper
 * and the communication library, and creates the OwsWebContentVm that does the session work.
 * Initialize then sets up the title bar and either runs the exit stage or calls StartOwsSession.
 * StartOwsSession copies the content view model's results onto the helper and, by the returned
 * state, restarts the session, closes a native service, goes on through NextButtonHandler, or
 * returns home. The helper is the shared state read by the next pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Cdm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.OwsContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.AppTracking.Abstractions;
using HPResourceInstance.Abstractions;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.ServiceRouting;


namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view model for the session start page. It passes PageId.OobeStartOws to
    /// CancelPageViewModel, which provides ShowCancelConfirmation and UpdateAssociatedStatus used
    /// below.
    /// </summary>
    public class OobeStartOwsViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private readonly IAppSettings _appSettings;
        private readonly IHPSystemUtilities _hpSystemUtilities;
        private readonly IDeveloperSettings _developerSettings;
        private ILogonService _logonService;
        private readonly IHPLauncher _launcher;

        /// <summary>
        /// Created when missing by FirstTimeInit or StartOwsSession, and set to null whenever a
        /// session is ended or the flow is cancelled. The next call that needs it then builds a
        /// fresh one.
        /// </summary>
        private OwsWebContentVm _owsWebContentVm;
        // Cross platform
        private IOobeSetupHelper _oobeSetupHelper = null;
        /// <summary>
        /// Written only by the IsFlowCancelled getter, so it holds whatever that getter last read
        /// from the helper.
        /// </summary>
        private bool _isFlowCancelled = false;
        private IOwsCommunication _owsLib = null;
        private readonly ILogHelper _logger;
        private string _lastProductStatusAsText = string.Empty;
        private string _lastOobeStatusAsText = string.Empty;
        /// <summary>
        /// Launch arguments from FirstTimeInit. They are passed to every GoHome, GoBack and
        /// GoToPage call, and their LaunchFrom value picks the flow variant.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        private bool _showProgressRing;
        private bool _showSmbPrinterModal;
        private bool _showUnrecoverableError;
        private string _lastError;
        private string _screenDetails;
        private bool _showScreenDetails;


        /// <summary>
        /// Every dependency except developerSettings is required and throws ArgumentNullException
        /// when null. developerSettings is only forwarded to each new OwsWebContentVm.
        /// </summary>
        public OobeStartOwsViewModel(IDeviceManager deviceManager, IHPLauncher launcher, IAppSettings appSettings, IHPSystemUtilities hpSystemUtilities, ILogHelper logger, IDeveloperSettings developerSettings = null) : base(PageId.OobeStartOws)
        {
            // The property initializer sets WaitingForData to false before this constructor body
            // runs, so a new instance starts with true.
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
            _logger = logger;
            _developerSettings = developerSettings;
            _appSettings = appSettings;
            _hpSystemUtilities = hpSystemUtilities;
            // Stays null until Initialize copies the content view model's LogonService after that
            // view model is initialized.
            _logonService = null;
            _launcher = launcher;
        }


        /// <summary>
        /// Code outside this class can swap or clear the content view model through this setter.
        /// The null checks below allow for that.
        /// </summary>
        public OwsWebContentVm OwsContentVm { get => _owsWebContentVm; set => _owsWebContentVm = value; }
        public bool WaitingForData { get; set; } = false;
        /// <summary>
        /// The getter reads ExitOobeSetup from the helper on each access and caches it in the
        /// field. Before FirstTimeInit the helper is null, so reading it then throws
        /// NullReferenceException.
        /// </summary>
        public bool IsFlowCancelled { get { return _isFlowCancelled = _oobeSetupHelper.ExitOobeSetup; } }
        public string NavigateUri { get; set; }
        /// <summary>
        /// These properties go through SetProperty, unlike the plain auto-properties around them.
        /// The UI-thread lambdas below change ScreenDetails and ShowProgressRing this way.
        /// </summary>
        public bool ShowProgressRing { get => _showProgressRing; set => SetProperty(ref _showProgressRing, value); }
        public bool ShowSmbPrinterModal { get => _showSmbPrinterModal; set => SetProperty(ref _showSmbPrinterModal, value); }
        public bool ShowUnrecoverableError { get => _showUnrecoverableError; set => SetProperty(ref _showUnrecoverableError, value); }
        public string LastError { get => _lastError; set => SetProperty(ref _lastError, value); }

        public string ScreenDetails { get => _screenDetails; set => SetProperty(ref _screenDetails, value); }
        public bool ShowScreenDetails { get => _showScreenDetails; set => SetProperty(ref _showScreenDetails, value); }

        /// <summary>
        /// Nothing in this class assigns this property. StartOwsSession reads it to pick a failure
        /// state, and Initialize reads it after the exit stage.
        /// </summary>
        public OobeOwsState CurrentState { get; set; }
        public bool ShowWebFrame { get; set; }

        public bool ShowLoginValueProp { get; set; } = false;

        public string ValuePropWebUri { get; set; }

        public bool IsGettingCommands { get; set; } = false;

        /// <summary>
        /// Initialize sets this to true before anything else, so its later !OdFlow check never sets
        /// the StartOws progress state.
        /// </summary>
        public bool OdFlow { get; set; } = false;

        /// <summary>
        /// oobeArgs is checked first, then the helper it carries, then owsLib. The helper and
        /// library fields are assigned before they are checked, so a throw leaves the new values in
        /// place. Calling this again keeps any existing content view model and does not rebuild it.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs, IOwsCommunication owsLib)
        {
            _logger?.LogEnter();
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            _owsLib = owsLib;
            if (_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            // Exposes the arguments and helper through the base page's properties for code that
            // works with the page generically.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            // Initialize uses this resource instance for the localized title text, so
            // FirstTimeInit must run before Initialize.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);


            if (_owsLib == null) throw new ArgumentNullException(nameof(_owsLib));

            // Gives the helper the same library instance, so other setup pages work with this
            // session and not a new one.
            _oobeSetupHelper.OwsLib = _owsLib;

            if (_owsWebContentVm == null)
            {
                _logger?.LogInfo("new owsWebContentVm");
                // we should create only one instance of OwsContentVm and move all that to Gotham
                // OOBE and Settings should share this instance
                // Settings would need to check if useronboarding already complete to see if any printers need upe
                // onboarded
                _owsWebContentVm = new OwsWebContentVm(_deviceManager, _launcher, _appSettings, _hpSystemUtilities, _owsLib, _logger, _developerSettings);
                _owsWebContentVm.SetupUtils = _oobeSetupHelper.SetupUtils;
                _owsWebContentVm.OobeArgs = _oobeArgs;
                // The null-conditional makes the comparison false when the list is null. ToList
                // copies the helper's queued events before they are appended to the content view
                // model.
                if (_oobeSetupHelper.EventsInSessionCreation?.Count > 0)
                {
                    _owsWebContentVm.EventsInSessionCreation.AddRange(_oobeSetupHelper.EventsInSessionCreation.ToList());
                }
            }
            if (_owsWebContentVm == null) throw new ArgumentNullException(nameof(_owsWebContentVm));
            _logger?.LogExit();
        }

        /// <summary>
        /// Saves the selection first. If the device is not installed yet, it may turn off Wi-Fi
        /// Direct and then checks and saves association. It then navigates on the UI thread: home
        /// when the flow is cancelled, home when invite print is skipped for an associated device,
        /// and to OobeOwsDone otherwise. Both home paths drop the content view model and end the
        /// library session.
        /// </summary>
        public async Task NextButtonHandler()
        {
            await _oobeSetupHelper.SaveRecentSelectedItem();
            if (!_oobeSetupHelper.IsDeviceInstalled)
            {
                // If device is not accosiate then set the print to direct from wifi to usb
                _logger?.LogEnter("NextButtonHandler device is not associated");
                // Wi-Fi Direct is only considered for a non-phone setup whose connection type is
                // neither Usb nor TempUsb.
                if (_oobeSetupHelper.IsPhone == false
                    && _oobeSetupHelper.ConnectionTypeSelected != ConnectionType.Usb
                    && _oobeSetupHelper.ConnectionTypeSelected != ConnectionType.TempUsb)
                {
                    // The callback overwrites this value. It is only read when IsWifiDirectEnabled
                    // returns true.
                    EnableDisableEnum setDirect = 0;
                    if (await _deviceManager.DeviceOperationService.IsWifiDirectEnabled(
                                _oobeSetupHelper.CurrentDevice,
                                (value) =>
                                {
                                    setDirect = value;
                                }))
                    {
                        if (setDirect == EnableDisableEnum.Enable)
                        {
                            // Only OperationCanceledException is caught here. Any other exception
                            // from the disable call propagates out of NextButtonHandler.
                            try
                            {
                                if (await _deviceManager.DeviceOperationService.SetDirectPrintEnableDisable(_oobeSetupHelper.CurrentDevice,
                                                                                                            EnableDisableEnum.Disable))
                                {
                                    // Set only when the device reports that disabling succeeded,
                                    // so a failed call leaves the flag as it was.
                                    _oobeSetupHelper.WifiDirectDisabled = true;
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                _logger?.LogException("", ex);
                            }
                        }
                    }
                }
                // Runs for every device that is not installed, whether or not the Wi-Fi Direct
                // branch ran.
                await _oobeSetupHelper.CheckAssociatednessSaveDevice();
            }
            else
            {
                _logger?.LogEnter("NextButtonHandler device is associated");
            }
            // Ending the session and navigating happen on the UI thread, because GoHome and
            // GoToPage change the visible page.
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                if (IsFlowCancelled)
                {
                    _owsWebContentVm = null;
                    _owsLib.EndOwsSession();
                    _logger?.LogJSessionEventDump("_owsWebContentVm set to null");
                    _oobeSetupHelper.GoHome(_oobeArgs);
                }
                else if (_oobeSetupHelper.SkipInvitePrint && _oobeSetupHelper.CurrentDevice.IsAssociated)
                {
                    _owsWebContentVm = null;
                    _owsLib.EndOwsSession();
                    _logger?.LogJSessionEventDump("_owsWebContentVm SkipInvitePrint set to null");
                    _oobeSetupHelper.GoHome(_oobeArgs);
                }
                else
                {
                    // Puts this helper back on the arguments before navigating, so the done page
                    // gets the same helper instance.
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeArgs.OobeSetupHelper;
                    _oobeSetupHelper.GoToPage(PageId.OobeOwsDone, _oobeArgs);
                }
            });
            _logger?.LogExit(() => $@"NextButtonHandler {_oobeSetupHelper.CurrentDevice?.ModelName} ip:{_oobeSetupHelper.CurrentDevice?.IpAddress}");
        }

        /// <summary>
        /// async void override: callers cannot await it, and exceptions after the first await are
        /// not returned to them. If the login value-prop overlay is showing, the first press only
        /// hides it. Otherwise the press syncs device data, shows the cancel confirmation and arms
        /// the cancel event.
        /// </summary>
        public override async void CancelButtonHandler()
        {
            _logger?.LogEnter();
            if (_owsWebContentVm != null && _owsWebContentVm.ShowLoginValueProp)
            {
                _owsWebContentVm.ShowLoginValueProp = false;
            }
            else
            {
                // Device data is copied back only when the content view model, the helper's device
                // and the content view model's device are all present.
                if (_owsWebContentVm != null && _oobeSetupHelper?.CurrentDevice != null && _owsWebContentVm.CurrentDevice != null)
                {
                    _logger?.LogInfo(() => $@"before _oobeSetupHelper.CurrentDevice= {_oobeSetupHelper.CurrentDevice} ## _owsWebContentVm.CurrentDevice= {_owsWebContentVm.CurrentDevice}");
                    // The helper's device is given the cloud-service flag found during the session
                    // before its other fields are copied.
                    _oobeSetupHelper.CurrentDevice.IsCdmCloudServiceSupported = _owsWebContentVm.IsCdmCloudServicePrinter;

                    // A fixed platform string is assigned only for a CDM printer without cloud
                    // service that CheckIfIsYetiPrinter accepts.
                    if (!_owsWebContentVm.IsCdmCloudServicePrinter && _owsWebContentVm.IsCdmPrinter && _owsWebContentVm.CheckIfIsYetiPrinter())
                    {
                        _oobeSetupHelper.CurrentDevice.PlsPlatform = "gen2Yeti";
                    }

                    _oobeSetupHelper.CurrentDevice.InitializeFrom(_owsWebContentVm.CurrentDevice, true);
                    _logger?.LogInfo(() => $@"after _oobeSetupHelper.CurrentDevice= {_oobeSetupHelper.CurrentDevice} ");
                }

                await UpdateAssociatedStatus();

                ShowCancelConfirmation = true;
                // Removing the handler before adding it keeps exactly one subscription when cancel
                // is pressed more than once. Removing a handler that is not subscribed does
                // nothing.
                _oobeSetupHelper.CancelEvent -= OobeSetupHelperOnCancelEvent;
                _oobeSetupHelper.CancelEvent += OobeSetupHelperOnCancelEvent;
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Runs one web session through the content view model and acts on the OobeOwsState it
        /// returns. options, if given, should be a Dictionary&lt;string, object&gt; with optional
        /// appSessionId and onboardingContext entries. The InFwUpdate path can restart the session
        /// by calling this method again.
        /// </summary>
        public async Task StartOwsSession(bool isPostOobe = false, bool skipUserSession = false, object options = null)
        {
            _logger?.LogEnter(() => $@"StartOwsSession poobe:{isPostOobe} skipuser:{skipUserSession} options:{(options == null ? "null" : "not null")}");
            // Start time in ticks for the elapsed-seconds timing logs. One tick is 100 ns, so a
            // difference of 25,000,000 ticks logs as 2.5 s.
            var local = DateTime.Now.Ticks;
            _logger?.LogD(() => $@"SendTimingData start local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
            bool owsComplete = false;
            // Repeats the creation done in FirstTimeInit, because earlier sessions or cancels may
            // have set the content view model to null.
            if (_owsWebContentVm == null)
            {
                _logger?.LogInfo("new owsWebContentVm");
                // we should create only one instance of OwsContentVm and move all that to Gotham
                // OOBE and Settings should share this instance
                // Settings would need to check if useronboarding already complete to see if any printers need upe
                // onboarded
                _owsWebContentVm = new OwsWebContentVm(_deviceManager, _launcher, _appSettings, _hpSystemUtilities, _owsLib, _logger, _developerSettings);
                _owsWebContentVm.SetupUtils = _oobeSetupHelper.SetupUtils;
                _owsWebContentVm.OobeArgs = _oobeArgs;
                if (_oobeSetupHelper.EventsInSessionCreation?.Count > 0)
                {
                    _owsWebContentVm.EventsInSessionCreation.AddRange(_oobeSetupHelper.EventsInSessionCreation.ToList());
                }
            }
            // The post-OOBE sub-flow stays unknown unless this is a post-OOBE run launched from
            // PoobeCec, which selects HPPlusConversion.
            var postAfuPrinterInstallSession = OwsPostOobeFlow.unknown;
            if (isPostOobe || _oobeSetupHelper.IsPostOobe)
            {
                // The parameter is forced to true when the helper is already post-OOBE, so the
                // content view model sees post-OOBE either way.
                isPostOobe = true;
                if (_oobeArgs.LaunchFrom == OobeLaunchFrom.PoobeCec.ToString())
                {
                    postAfuPrinterInstallSession = OwsPostOobeFlow.HPPlusConversion;
                    _logger?.LogJSessionEventDump("set flow to HPPlusConversion");
                    _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Flow", OwsPostOobeFlow.HPPlusConversion.ToString()));

                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "PostOobe-v01", "/", "CecHpPlusConversion", null, null, null, true, false);
                }
            }

            string appSessionId = null;
            if (options != null)
            {
                try
                {
                    // With the as cast, any other options type gives null. The null-conditional
                    // checks then fail, and appSessionId stays null.
                    Dictionary<string, object> serviceOptions = options as Dictionary<string, object>;
                    if (serviceOptions?.ContainsKey("appSessionId") == true)
                    {
                        appSessionId = serviceOptions["appSessionId"] as string;
                    }
                    // Only one session id is allowed at a time. If the helper holds "A" and this
                    // call brings "B", or brings no id, the method returns without starting a
                    // session.
                    if (!string.IsNullOrEmpty(_oobeSetupHelper.AppSessionIdFromOD) && _oobeSetupHelper.AppSessionIdFromOD != appSessionId)
                    {
                        _logger?.LogExit(()=>$@"another session {_oobeSetupHelper.AppSessionIdFromOD} in progress exit this one {appSessionId} not started");
                        _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
                        return;
                    }
                    // Recording the id, even a null one, makes later calls with a different id hit
                    // the check above.
                    _oobeSetupHelper.AppSessionIdFromOD = appSessionId;
                    _logger?.LogJSessionEventDump(() => $@"starting ows session {appSessionId}");
                    // The session data is read, changed and then assigned back through the
                    // property, so the library is given the updated object.
                    var sessionData = _owsLib.SessionData;
                    JObject sessionContext = null;
                    if (serviceOptions?.ContainsKey("onboardingContext") == true)
                    {
                        try
                        {
                            // The cast throws when the entry is not a JObject, and the inner catch
                            // only logs it. SelectToken returns null when there is no
                            // sessionContext key.
                            var onboardingContext = (JObject)serviceOptions["onboardingContext"];
                            if (onboardingContext != null)
                            {
                                sessionContext = (JObject)onboardingContext.SelectToken("sessionContext");
                                _logger?.LogJSessionEventDump(() => $@"adding sessionContext to ows session {sessionContext.ToString()}");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogException($@"cannot convert onboardingContext", ex);
                        }
                    }
                    if (sessionContext != null)
                    {
                        sessionData.setupApp.onboardingDirectorSessionContext = sessionContext;
                        _owsLib.SessionData = sessionData;
                        // When a session context from onboardingContext is attached, the user
                        // session is skipped even if the caller asked for it.
                        skipUserSession = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException(() => $@"options does not contain ServiceOptions instead {options?.GetType()} {options?.ToString()}", ex);
                }
            }
            // The helper is not updated until this await completes. The result fields are copied
            // right after it.
            var owsState = await _owsWebContentVm.StartOwsSession(isPostOobe, postAfuPrinterInstallSession, skipUserSession);
            if (_owsWebContentVm != null)
            {
                // Copies the session outcome onto the shared helper so later pages and the
                // branches below can read it from there.
                _oobeSetupHelper.ExitOobeSetup = _owsWebContentVm.IsFlowCancelled;
                _oobeSetupHelper.OwsCompleted = _owsWebContentVm.OwsSetupCompleted;
                _oobeSetupHelper.FirstPrintUrl = _owsWebContentVm.FirstPrintUrl;
                _oobeSetupHelper.PostOwsActivities = _owsWebContentVm.PostOwsActivities;
                _oobeSetupHelper.SkipInvitePrint = _owsWebContentVm.SkipInvitePrint;
                _oobeSetupHelper.IsUserOnboardingComplete = _owsWebContentVm.IsUserOnboardingComplete;
                // Appends and does not replace, so a restarted session adds its state text after
                // the first run's text.
                _oobeSetupHelper.CumulativeStateString.Append(_owsWebContentVm.CumulativeStateString);
                if (_owsWebContentVm.OnboardingStageServiceResult != null)
                {
                    // The result JObject becomes a dictionary. The EndSession branch passes it
                    // when closing the native service.
                    _oobeSetupHelper.SaveResult =
                        _owsWebContentVm.OnboardingStageServiceResult.ToObject<Dictionary<string, object>>();
                }
            }
            _logger?.LogInfo(() => $@"StartOwsSession {_oobeSetupHelper.CumulativeStateString}");

            // Firmware-update outcome. A postAfuPrinterInstallSession activity triggers a cleanup
            // and a restarted session. No post activities means going home. A non-empty set
            // without that key does nothing in this branch.
            if (owsState == OobeOwsState.InFwUpdate)
            {
                if (_oobeSetupHelper.PostOwsActivities?.Count > 0)
                {
                    if (_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.postAfuPrinterInstallSession.ToString()))
                    {
                        // The activity key is removed from the helper's dictionary before the
                        // cleanup and the restart.
                        _oobeSetupHelper.PostOwsActivities.Remove(OwsActivities.postAfuPrinterInstallSession.ToString());
                        if (ShowScreenDetails)
                        {
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeStartOws:Start_PostAfuPrinterInstallSession");
                        }
                        _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_PostAfuPrinterInstallSession", DateTime.Now.ToString("O")));

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartPostAfuPrinterInstallSession", null, null, null, true, false);

                        string p;

                        // Settings keys are built from the lowercased device Uuid. For Uuid
                        // "ABC-1" the names are "ExitPostFwUpdate_abc-1" and
                        // "FWUpdatePending_abc-1".
                        p = _oobeSetupHelper.CurrentDevice.Uuid;

                        p = p.ToLower();

                        var old = $@"{OwsSupportedActionsEnum.ExitPostFwUpdate.ToString()}_{p}";

                        var oldPending = $@"FWUpdatePending_{p}";

                        var oldSetting = await _owsWebContentVm.CommonHelper.GetSettingPartial(old);

                        // The pending setting is deleted only after the first setting was found
                        // and deleted. Each outcome is logged.
                        if (!string.IsNullOrEmpty(oldSetting?.SettingName))
                        {
                            if (await _owsWebContentVm.CommonHelper.DeleteSetting(oldSetting.SettingName))
                            {
                                _logger?.LogJSessionEventDump(() => $@"postAfuPrinterInstallSession delete setting {oldSetting?.SettingName}");
                                if (await _owsWebContentVm.CommonHelper.DeleteSetting(oldPending))
                                    _logger?.LogJSessionEventDump(() => $@"postAfuPrinterInstallSession delete setting {oldPending}");
                                else
                                    _logger?.LogJSessionEventDump(() => $@"postAfuPrinterInstallSession delete setting {oldPending} failed");
                            }
                            else
                                _logger?.LogJSessionEventDump(() => $@"postAfuPrinterInstallSession delete setting {oldSetting?.SettingName} failed");
                        }
                        else
                            _logger?.LogJSessionEventDump(() => $@"postAfuPrinterInstallSession but setting not found {old}");

                        // Invoke endOwsSession here
                        _owsLib.EndOwsSession();
                        // Order: the library session ends, the progress state moves to PostAfuOws,
                        // user and session data are reset, and ExitOobeSetup is cleared so the
                        // restarted run is not treated as cancelled.
                        _oobeSetupHelper.CurrentState = OobeProgressStates.PostAfuOws;
                        await _owsLib.InitializeUserSessionData();
                        await _owsLib.InitializeSessionData();
                        _oobeSetupHelper.ExitOobeSetup = false;
                        // The nested call passes skipUserSession as true. It reuses the existing
                        // content view model, which was not set to null here.
                        _oobeSetupHelper.PostAfuSkipUserSession = true;
                        // Invoke start OWS from here
                        await StartOwsSession(false, true);

                        if (ShowScreenDetails)
                        {
                            await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeStartOws:End_PostAfuPrinterInstallSession");
                        }
                        _oobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_PostAfuPrinterInstallSession", DateTime.Now.ToString("O")));

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndPostAfuPrinterInstallSession", null, null, null, true, false);
                    }
                }
                else
                {
                    // With no post activities the flow returns home. The session is ended and the
                    // content view model dropped only if the flow was cancelled.
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        if (IsFlowCancelled)
                        {
                            if (_owsWebContentVm != null)
                            {
                                _owsWebContentVm.IsFlowCancelled = true;
                                _owsWebContentVm = null;
                                _owsLib.EndOwsSession();
                            }
                            _logger?.LogJSessionEventDump("_owsWebContentVm set to null");
                        }
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    });
                }
                _logger?.LogD(() => $@"SendTimingData start end StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
            }
            else if (owsState == OobeOwsState.EndSession && (!IsFlowCancelled))
            {
                // Reached only for EndSession when the flow is not cancelled. A flow started with
                // an app session id closes the native service. Any other flow goes on through
                // NextButtonHandler.
                _oobeSetupHelper.CurrentState = OobeProgressStates.OwsCmplt;
                _oobeSetupHelper.SkipInvitePrint = _owsWebContentVm.SkipInvitePrint;

                owsComplete = true;
                if (_oobeSetupHelper.AppSessionIdFromOD != null)
                {
                    ServiceInstance jwebYetiActivationService = null;
                    if (_owsLib != null)
                    {
                        jwebYetiActivationService = _owsLib.NtvYetiServiceInstance;
                        if (jwebYetiActivationService != null)
                        {
                            var reason = ServiceClosedReason.ServiceFinished;
                            // The native activation service is closed as finished with the saved
                            // result dictionary. The UI then goes back and the native stage flag
                            // is cleared.
                            jwebYetiActivationService.Close(reason, false, _oobeSetupHelper.SaveResult);
                            _logger?.LogJSessionEventDump(() => $@"send CLOSE event to jwebYetiActivationService with reason:{reason} resultData: {(_oobeSetupHelper.SaveResult != null ? String.Join(", ", _oobeSetupHelper.SaveResult.Select(kvp => $"{kvp.Key}:{kvp.Value} ")) : "")} ");
                            jwebYetiActivationService = null;
                            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                ScreenDetails = "Gotham:OobeStartOws:Close_NtvYetiSession";
                                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                                _oobeSetupHelper.GoBack(_oobeArgs);
                                _oobeSetupHelper.ShellTitleBar.HideNavigation();
                                _oobeSetupHelper.OdNativeStageLaunched = false;
                            });
                        }
                        else
                            _logger?.LogError("jwebYetiActivationService is null");
                    }
                    else
                        _logger?.LogError("owsLib is null");
                    // The timestamp and data event are recorded even when the library or the
                    // service instance was missing.
                    _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_NtvYetiSession", DateTime.Now.ToString("O")));

                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndNtvYetiSession", null, null, null, true, false);
                }
                else
                {
                    await NextButtonHandler();
                }
                _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
            }
            else if (owsState != OobeOwsState.GetSetupCommandsCancel)
            {
                // Reached for every state other than InFwUpdate, a non-cancelled EndSession and
                // GetSetupCommandsCancel, so a cancelled EndSession also ends up here.
                // GetSetupCommandsCancel does nothing further. Cancelled and ErrorSmbIncomplt set
                // the Cancel state, end the session and go home.
                if (owsState == OobeOwsState.Cancelled || owsState == OobeOwsState.ErrorSmbIncomplt)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.Cancel;
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        if (_owsWebContentVm != null)
                        {
                            _owsWebContentVm.IsFlowCancelled = true;
                            _owsWebContentVm = null;
                            _owsLib.EndOwsSession();
                        }
                        _oobeSetupHelper.GoHome(_oobeArgs);
                    });
                    _logger?.LogExit(() => $@"StartOwsSession {_oobeSetupHelper.CurrentState}");
                    _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
                }
                else
                {
                    // Failure mapping. This page's CurrentState of Error gives OwsFailSession.
                    // ErrorMinLedm from this page or from the returned state gives OwsFailMinLEDM,
                    // and because it is checked second it wins over the first.
                    if (CurrentState == OobeOwsState.Error)
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailSession;
                    }
                    if (CurrentState == OobeOwsState.ErrorMinLedm || owsState == OobeOwsState.ErrorMinLedm)
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailMinLEDM;
                    }
                    // A manual install, or a cancel with ManualInstallThenExit set, returns at
                    // once and leaves the navigation to whatever set those states.
                    if (_oobeSetupHelper.CurrentState == OobeProgressStates.ManualInstall
                        ||
                        (_oobeSetupHelper.CurrentState == OobeProgressStates.Cancel
                         && _oobeSetupHelper.ManualInstallThenExit))
                    {
                        _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
                        return;
                    }

                    if (!owsComplete)
                    {
                        // On cancel the method returns either way. It only navigates home when the
                        // back stack has entries and the current frame is not the OobeCheckOd
                        // page.
                        if (IsFlowCancelled || _owsWebContentVm?.IsFlowCancelled == true)
                        {
                            if (Navigation?.BackStackArgs?.Count > 0)
                            {
                                if (_oobeSetupHelper.CurrentFrameTypeName != PageId.OobeCheckOd.ToString())
                                {
                                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                    {
                                        _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFail;
                                        _logger?.LogJSessionEventDump("flow cancelled");
                                        _owsWebContentVm = null;
                                        _owsLib.EndOwsSession();
                                        _logger?.LogJSessionEventDump("_owsWebContentVm set to null");
                                        _oobeSetupHelper.GoHome(_oobeArgs);
                                    });
                                }
                                _logger?.LogExit(() => $@"StartOwsSession CurrentState:{CurrentState} _oobeSetupHelper.CurrentState:{_oobeSetupHelper.CurrentState}");
                                _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
                            }
                            return;
                        }

                        _logger?.LogError("StartOwsSession did not succeed");
                        // A USB choice with no USB connection becomes a USB-specific failure and a
                        // NotWinUsb connection type.
                        if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb &&
                            !_oobeSetupHelper.CurrentDevice.IsUsbConnected)
                        {
                            _oobeSetupHelper.PrinterConnection = PrinterConnectionType.NotWinUsb;
                            _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFailUsb;
                        }

                        // Any state outside the three specific failures becomes the generic
                        // OwsFail. For example StartOws becomes OwsFail, while OwsFailUsb stays as
                        // it is.
                        if (_oobeSetupHelper.CurrentState != OobeProgressStates.OwsFailMinLEDM &&
                            _oobeSetupHelper.CurrentState != OobeProgressStates.OwsFailSession && _oobeSetupHelper.CurrentState != OobeProgressStates.OwsFailUsb)
                        {
                            _oobeSetupHelper.CurrentState = OobeProgressStates.OwsFail;
                        }
                        // Passes the failure on through NextButtonHandler. That method navigates
                        // to the done page unless the flow is cancelled or invite print is skipped
                        // for an associated device.
                        if (!IsFlowCancelled)
                        {
                            await NextButtonHandler();
                        }
                    }
                    _logger?.LogExit("StartOwsSession");
                    _logger?.LogD(() => $@"SendTimingData end local StartOwsSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - local).TotalSeconds} s");
                }
            }
        }

        /// <summary>
        /// Handler for the helper's CancelEvent, subscribed in CancelButtonHandler after the
        /// confirmation is shown. It marks the content view model as exiting, runs its exit
        /// activities, saves the selection and ends the bootstrap of a CheckOd page on the back
        /// stack.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.LayoutRules", "SA1509:OpeningCurlyBracketsMustNotBePrecededByBlankLine", Justification = "Reviewed. Suppression is OK here.")]

        private async void OobeSetupHelperOnCancelEvent(object sender, object o)
        {
            _logger?.LogEnter();
            if (_owsLib != null)
            {
                // The progress ring and screen-detail text only change when ShowScreenDetails is
                // on, which Initialize sets from the ShowScreenNames developer feature.
                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        if (_owsWebContentVm != null)
                        {
                            _owsWebContentVm.ScreenDetails = "Gotham:OobeStartOws:Start_PerformExitActivities";
                        }
                        ShowProgressRing = true;
                    });
                }

                if (_owsWebContentVm != null)
                {
                    // ExitOobeSetup is set on the content view model before PerformExitActivities
                    // gets the sender and argument.
                    _owsWebContentVm.ExitOobeSetup = true;
                    _owsWebContentVm.PerformExitActivities(sender, o);
                }
                else
                {
                    _logger?.LogError("owsWebContentVm is null");
                }

                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ShowProgressRing = false;
                        if (_owsWebContentVm != null)
                        {
                            _owsWebContentVm.ScreenDetails = "Gotham:OobeStartOws:End_PerformExitActivities";
                        }
                    });
                }
            }
            else
            {
                _logger?.LogError("owsLib is null");
            }
            // Runs whether or not the library was present, so the selection is saved and the
            // bootstrap ended in both cases.
            await _oobeSetupHelper.SaveRecentSelectedItem();
            SetExitJweb();
            _logger?.LogExit();
        }

        /// <summary>
        /// Acts only when the back stack holds at least two entries and the last one is
        /// OobeCheckOd. For [Home, OobeCheckOd] it calls EndBootstrap. For a single OobeCheckOd
        /// entry it does nothing.
        /// </summary>
        private void SetExitJweb()
        {
            _logger?.LogEnter();
            if (Navigation != null && Navigation?.BackStackArgs?.Count > 1 &&
                Navigation.BackStackArgs[Navigation.BackStackArgs.Count - 1].PageKey == PageId.OobeCheckOd)
            {
                try
                {
                    // The direct cast throws InvalidCastException for any other view model type,
                    // and the catch below only logs it.
                    var viewmodel = (OobeCheckOdViewModel)Navigation.BackStackArgs[Navigation.BackStackArgs.Count - 1].ViewModel;
                    viewmodel?.EndBootstrap();
                }
                catch (Exception ex)
                {
                    _logger?.LogException("exception", ex);
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Needs FirstTimeInit first, because it reads the content view model, the helper, the
        /// arguments and the resource instance. It returns early when exit was already requested.
        /// Otherwise it sets up the title bar, initializes the content view model, and then runs
        /// the exit stage or a full session.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter(true);
            OdFlow = true;
            _logger?.LogInfo("Testing OD Flow");
            _owsWebContentVm.UsingODFlow = OdFlow;
            if (_oobeSetupHelper.ExitOobeSetup == false)
            {
                // Screen names are shown only when the ShowScreenNames developer feature is on.
                // ShowScreenDetails then also enables the cancel handler's progress updates.
                if (_oobeSetupHelper.DeveloperSettings.IsCustomFeatureEnabled("ShowScreenNames"))
                {
                    ScreenDetails = $@"Gotham:OobeStartOws flow";
                    ShowScreenDetails = true;
                }
                _owsWebContentVm.WaitingForData = false;
                // Stores whether the current device supports the CDM service for
                // IRemoteAuthHelper. CancelButtonHandler later reads the content view model's CDM
                // flags.
                _oobeSetupHelper.IsCdmPrinter = await _oobeSetupHelper.DeviceManager.DeviceOperationService.IsCdmServiceSupported<IRemoteAuthHelper>(_oobeSetupHelper.CurrentDevice);
            }
            else
            {
                _logger?.LogExit(true);
                return;
            }

            // The onboarding type is set only when there is a current device. A PoobeCec launch
            // also marks the helper post-OOBE, which StartOwsSession reads.
            if (_oobeSetupHelper.CurrentDevice != null)
            {
                _oobeArgs.onBoardingType = OwsSetupOnboardingType.printerSetup;
                _oobeSetupHelper.userOnboardingType = OwsSetupOnboardingType.printerSetup;
                if (_oobeArgs.LaunchFrom == OobeLaunchFrom.PoobeCec.ToString())
                {
                    // Poobe  + CEC flow
                    _oobeSetupHelper.IsPostOobe = true;
                    ScreenDetails = "Gotham:OobeStartOws POOBE flow";
                }
            }

            _owsWebContentVm.OobeArgs = _oobeArgs;
            // These launch sources get an empty title. Every other source gets the localized
            // OobeSetup string.
            if (_oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingLaunch.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingTile.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingPerson.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingToast.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.UserOnboardingProtocol.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.PoobeCec.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkFax.ToString()
             || _oobeArgs.LaunchFrom == OobeLaunchFrom.DeeplinkShortcuts.ToString())
            {
                // temporary solution to remove Printer Setup title bar from user onboarding and POOBE and fax and printcode flows
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                    string.Empty,
                    PageId.OobeInitialize,
                    false,
                    false,
                    null,
                    false
                );

            }
            else
            {
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                            _resourceInstance.GetString("OobeSetup"),
                            PageId.OobeInitialize,
                            false,
                            false,
                            null,
                            false);
            }

            _oobeSetupHelper.ShellTitleBar.HideNavigation();
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton();
            // The title bar is handed to the content view model before its Initialize call, and
            // the cancel action is set on it after that call.
            _owsWebContentVm.ShellTitleBar = _oobeSetupHelper.ShellTitleBar;
            await _owsWebContentVm.Initialize(_oobeSetupHelper.CurrentDevice, _oobeSetupHelper.ConnectionHelper);
            // The title bar's cancel action is routed to CancelButtonHandler, which adds the
            // value-prop and confirmation handling.
            _owsWebContentVm.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _logonService = _owsWebContentVm.LogonService;
            ShowCancelConfirmation = false;
            // The flag ends up true while the session runs. The session branch clears it again
            // afterwards when the content view model still exists.
            _owsWebContentVm.WaitingForData = false;

            if (_owsWebContentVm != null)
            {
                _owsWebContentVm.WaitingForData = true;
            }
            if (!OdFlow)
                _oobeSetupHelper.CurrentState = OobeProgressStates.StartOws;
            // temporary solution to handle exit oobe from ntv app due to no shared code in activities

            if (_oobeArgs.LaunchFrom == "app-ntv-exitoobe")
            {
                // The exit-stage path runs StartExitOobeStage instead of a full session. Post
                // activities are copied only when this page's CurrentState is EndSession.
                ScreenDetails = "Gotham:OobeStartOws LaunchfromNtvExitoobe ";
                await _owsWebContentVm.StartExitOobeStage();
                if (CurrentState == OobeOwsState.EndSession)
                {
                    _oobeSetupHelper.PostOwsActivities = _owsWebContentVm.PostOwsActivities;
                }
                if (!IsFlowCancelled)
                {
                    await NextButtonHandler();
                }
                _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_NtvExitOobeSession", DateTime.Now.ToString("O")));

                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndNtvExitOobeSession", null, null, null, true, false);
                ScreenDetails = "Gotham:OobeStartOws End_NtvExitOobeSession ";
            }
            else
            {
                // The launch's additionalArgs become StartOwsSession's options, which is where
                // appSessionId and onboardingContext come from.
                await StartOwsSession(_oobeSetupHelper.IsPostOobe, false, _oobeArgs.additionalArgs);
                // The screen key names the final progress state. OwsCmplt, for example, gives
                // "Result_OwsCmplt".
                var screenKey = $@"Result_{_oobeSetupHelper.CurrentState.ToString()}";

                // Skipped when the tracker instance is null. The returned task is not awaited.
                TrackerSingleton.Instance?.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "OobeOwsDonePage", screenKey,
                       TrackerSingleton.Instance.LocalContext, null);
                // The content view model may already be null here, because ending or cancelling a
                // session sets it to null.
                if (_owsWebContentVm != null)
                {
                    _owsWebContentVm.WaitingForData = false;
                }
            }
            _logger?.LogExit(true);
        }

        /// <summary>
        /// Only flags the content view model as cancelled. It does not end the library session or
        /// navigate.
        /// </summary>
        public void StopSession()
        {
            _logger?.LogEnter();
            if (_owsWebContentVm != null)
            {
                _owsWebContentVm.IsFlowCancelled = true;
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// The modals are hidden on the calling thread. WaitingForData is then cleared and the flow
        /// goes home on the UI thread.
        /// </summary>
        public async Task DoneHandler()
        {
            ShowSmbPrinterModal = false;
            ShowUnrecoverableError = false;
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                WaitingForData = false;
                _oobeSetupHelper.GoHome(_oobeArgs);
            });
        }
    }
}
