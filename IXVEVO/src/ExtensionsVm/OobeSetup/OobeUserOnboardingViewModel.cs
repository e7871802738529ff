/*
 * Runs the user-onboarding page of out-of-box setup. It builds an OWS web content view model,
 * checks internet and logon state, runs the onboarding session and copies its results into the
 * shared setup helper. FirstTimeInit must run first: it stores the event args, setup helper and
 * OWS library, and Initialize, the session method and the cancel path all use them. Initialize
 * then sets up the title bar, starts the user session and runs UserOnboardingSession. Last, on the
 * UI thread, it ends the OWS session, goes home and drops the content view model. The cancel
 * button, the helper's cancel event and the error-OK retry path all act on that same content view
 * model and helper state.
 */
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.OwsContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using System.Text;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.AppTracking.Abstractions;


namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view model for the onboarding step. The page's cancel behaviour comes from overriding
    /// the base CancelButtonHandler.
    /// </summary>
    public class OobeUserOnboardingViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private readonly IAppSettings _appSettings;
        private readonly IHPSystemUtilities _hpSystemUtilities;
        private readonly IDeveloperSettings _developerSettings;
        private IXVEVO.Jarvis.Auth.ILogonService _logonService;
        private readonly IHPLauncher _launcher;

        /// <summary>
        /// Every service except developer settings must be non-null. Developer settings may be null
        /// and is only passed on to each content view model this class creates.
        /// </summary>
        public OobeUserOnboardingViewModel(
            IDeviceManager deviceManager,
            IHPLauncher launcher,
            IAppSettings appSettings,
            IHPSystemUtilities hpSystemUtilities,
            ILogHelper logger,
            IDeveloperSettings developerSettings = null) : base(PageId.OobeUserOnboarding)
        {
            if (_owsWebContentVm != null)
                _owsWebContentVm.WaitingForData = true;

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            if (launcher == null)
                throw new ArgumentNullException(nameof(launcher));
            _logger = logger;
            _developerSettings = developerSettings;
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _hpSystemUtilities = hpSystemUtilities ?? throw new ArgumentNullException(nameof(hpSystemUtilities));
            _logonService = null;
            _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));

            // Supplies localized strings, such as the retry spinner text used in OnErrorOkHandler.
            // FirstTimeInit fetches it again.
            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OobeSetup);
        }

        #region public properties

        /// <summary>
        /// Exposes the same backing field that FirstTimeInit and Initialize create and that
        /// Initialize clears, so it reads null after a completed run until a new content view model
        /// is built.
        /// </summary>
        public OwsContentVm.OwsWebContentVm OwsContentVm
        {
            get => _owsWebContentVm;

            set => _owsWebContentVm = value;
        }

        public bool WaitingForData { get; set; }

        /// <summary>
        /// Reading this copies the helper's ExitOobeSetup flag into _isFlowCancelled, so the value
        /// always comes from the shared helper. It throws if FirstTimeInit has not yet supplied the
        /// helper.
        /// </summary>
        public bool IsFlowCancelled
        {
            get
            {
                return _isFlowCancelled = _oobeSetupHelper.ExitOobeSetup;
            }
        }

        public string NavigateUri { get; set; }

        public OobeOwsState CurrentState { get; set; }

        public bool ShowWebFrame { get; set; }

        public bool ShowLoginValueProp { get; set; }

        public string ValuePropWebUri { get; set; }

        /// <summary>
        /// Only this and the next two properties raise change notifications through SetProperty.
        /// The automatic properties in this region do not.
        /// </summary>
        public bool ShowInternetError
        {
            get => _showInternetError;

            set => SetProperty(ref _showInternetError, value, nameof(ShowInternetError));
        }

        public bool ShowProgressRing
        {
            get => _showProgressRing;

            set => SetProperty(ref _showProgressRing, value, nameof(ShowProgressRing));
        }

        public string SpinnerText
        {
            get => _spinnerText;

            set => SetProperty(ref _spinnerText, value, nameof(SpinnerText));
        }

        public bool IsGettingCommands { get; set; }
        #endregion public properties

        #region public functions

        /// <summary>
        /// Must run before Initialize or a session call. It wires the args, helper and OWS library
        /// into this page and its base properties, then builds the content view model if none
        /// exists yet.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs, IOwsCommunication owsLib)
        {
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));

            _oobeArgs = oobeArgs;

            _oobeSetupHelper = oobeArgs.OobeSetupHelper;

            _owsLib = owsLib;

            // The checks come after the assignments, so a call that throws here still leaves
            // _oobeArgs and the other earlier fields set.
            if (_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OobeSetup);

            if (_owsLib == null)
                throw new ArgumentNullException(nameof(_owsLib));

            if (_owsWebContentVm == null)
            {
                _logger?.LogInfo(LogLevel.Trace, "new owsWebContentVm");

                _owsWebContentVm = new OwsContentVm.OwsWebContentVm(_deviceManager, _launcher, _appSettings, _hpSystemUtilities, _owsLib, _logger, _developerSettings);
                _owsWebContentVm.SetupUtils = _oobeSetupHelper.SetupUtils;
                _owsWebContentVm.OobeArgs = _oobeArgs;

                // The helper's session-creation events are copied as a snapshot. Events added to
                // the helper later do not reach this content view model.
                if (_oobeSetupHelper.EventsInSessionCreation?.Count > 0)
                {
                    _owsWebContentVm.EventsInSessionCreation.AddRange(_oobeSetupHelper.EventsInSessionCreation.ToList());
                }
            }

            if (_owsWebContentVm == null)
                throw new ArgumentNullException(nameof(_owsWebContentVm));

        }

        /// <summary>
        /// Either backs out of the login value-prop screen or asks the user to confirm leaving
        /// setup.
        /// </summary>
        public override async void CancelButtonHandler()
        {
            _logger?.LogEnter();
            // When the value-prop screen is up, Cancel only hides it and returns to the web flow
            // instead of offering to exit.
            if (_useBrowserAuthenticator || _owsWebContentVm?.ShowLoginValueProp == true)
            {
                _owsWebContentVm.ShowLoginValueProp = false;
            }
            else
            {
                await UpdateAssociatedStatus();

                ShowCancelConfirmation = true;

                // Removing before adding keeps a single subscription, so pressing Cancel several
                // times does not make one cancel event run the exit handler more than once.
                _oobeSetupHelper.CancelEvent -= OobeSetupHelperOnCancelEvent;
                _oobeSetupHelper.CancelEvent += OobeSetupHelperOnCancelEvent;
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Runs one onboarding session in the content view model and turns its result into a
        /// progress state on the helper. It also copies the session outputs on success.
        /// </summary>
        public async Task UserOnboardingSession(bool isPostOobe = false)
        {
            _logger?.LogEnter("UserOnboardingSession");
            bool succeeded = false;

            OobeOwsState state = await _owsWebContentVm.StartUserOnboardingSession(_oobeArgs, false);

            // The content view model's state trail is appended to the helper's cumulative string,
            // so the states of repeated sessions build up in one string.
            if (_owsWebContentVm != null)
                _oobeSetupHelper.CumulativeStateString.Append(_owsWebContentVm.CumulativeStateString);

            _logger?.LogInfo(LogLevel.Trace, () => $"UserOnboardingSession {_oobeSetupHelper.CumulativeStateString}");

            // Passes a cancel from the web flow on to the helper. The IsFlowCancelled reads below
            // then see that flag.
            if (_owsWebContentVm?.IsFlowCancelled == true)
                _oobeSetupHelper.ExitOobeSetup = true;

            // Only a clean end that nobody cancelled counts as success. Completion flags, the
            // first-print URL and post-OWS activities are handed to the helper for later pages.
            if (state == OobeOwsState.EndSession && !IsFlowCancelled)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.OwsUserCmplt;

                if (_owsWebContentVm != null)
                {
                    _oobeSetupHelper.OwsCompleted = _owsWebContentVm.OwsSetupCompleted;
                    _oobeSetupHelper.FirstPrintUrl = _owsWebContentVm.FirstPrintUrl;
                    _oobeSetupHelper.PostOwsActivities = _owsWebContentVm.PostOwsActivities;
                    _oobeSetupHelper.SkipInvitePrint = _owsWebContentVm.SkipInvitePrint;
                    _oobeSetupHelper.IsUserOnboardingComplete = _owsWebContentVm.IsUserOnboardingComplete;
                }

                succeeded = true;
            }

            // Returns early so the error mapping below cannot overwrite the Cancel state. The
            // content view model's flag is set on the UI thread.
            if (state == OobeOwsState.Cancelled)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.Cancel;
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    if (_owsWebContentVm != null)
                        _owsWebContentVm.IsFlowCancelled = true;
                });

                _logger?.LogExit("UserOnboardingSession");
                return;
            }

            // The first check reads this page's own CurrentState property and the session result,
            // so a session error is mapped from either source.
            if (CurrentState == OobeOwsState.Error || state == OobeOwsState.Error)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.OwsUserFailSession;
            }

            // This runs after the generic error check. When one source reports Error and the other
            // reports ErrorMinLedm, the helper ends at OwsUserFailMinLEDM.
            if (CurrentState == OobeOwsState.ErrorMinLedm || state == OobeOwsState.ErrorMinLedm)
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.OwsUserFailMinLEDM;
            }

            // A failure caused by cancellation returns after one log entry. Any other unsuccessful
            // result, such as Error, is logged as not succeeded.
            if (!succeeded)
            {
                if (IsFlowCancelled || _owsWebContentVm?.IsFlowCancelled == true)
                {
                    _logger?.LogInfo(LogLevel.Error, "StartUserOnboardingSession canceled", true);
                    _logger?.LogExit("UserOnboardingSession");
                    return;
                }
                _logger?.LogInfo(LogLevel.Error, "StartUserOnboardingSession did not succeed", true);
            }

            _logger?.LogExit("UserOnboardingSession");
        }

        /// <summary>
        /// Only flags the content view model as cancelled. It does nothing once Initialize has
        /// cleared that view model.
        /// </summary>
        public void StopSession()
        {
            _logger?.LogEnter("StopSession");

            if (_owsWebContentVm != null)
                _owsWebContentVm.IsFlowCancelled = true;

            _logger?.LogExit("StopSession");
        }

        /// <summary>
        /// Handles a confirmed cancel. It saves the current selection, then runs the content view
        /// model's exit activities with the progress ring shown.
        /// </summary>
        private async void OobeSetupHelperOnCancelEvent(object sender, object o)
        {
            _logger?.LogEnter();
            _oobeSetupHelper.SaveRecentSelectedItem();

            if (_owsWebContentVm != null)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    _owsWebContentVm.ScreenDetails = "Gotham:OobeUserOnb:Start_PerformExitActivities";
                    ShowProgressRing = true;
                });
                // This sits between the two UI-thread steps so the progress ring covers the exit
                // activities. It is called without await.
                _owsWebContentVm.PerformExitActivities(sender, o);

                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ShowProgressRing = false;
                    _owsWebContentVm.ScreenDetails = "Gotham:OobeUserOnb:End_PerformExitActivities";
                });
            }

            _logger?.LogExit();
        }

        #endregion

        /// <summary>
        /// Main entry for the page. It prepares the title bar and user session, decides between the
        /// internet-error view and running the session, then leaves the flow and clears the content
        /// view model.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter("OobeUserOnboardingViewModel Initialize");
            // When the helper already signals exit, nothing runs except the logging.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                if (_owsWebContentVm != null)
                    _owsWebContentVm.WaitingForData = false;

                // Hides navigation and the software back button, so Cancel in the title bar is the
                // only way out of the page.
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false,
                    null, false, false);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

                if (_owsWebContentVm == null)
                {
                    _logger?.LogInfo(LogLevel.Trace, "new owsWebContentVm");

                    _owsWebContentVm = new OwsContentVm.OwsWebContentVm(_deviceManager, _launcher, _appSettings, _hpSystemUtilities, _owsLib, _logger, _developerSettings);
                    _owsWebContentVm.SetupUtils = _oobeSetupHelper.SetupUtils;
                    _owsWebContentVm.OobeArgs = _oobeArgs;

                    if (_oobeSetupHelper.EventsInSessionCreation?.Count > 0)
                    {
                        _owsWebContentVm.EventsInSessionCreation.AddRange(_oobeSetupHelper.EventsInSessionCreation.ToList());
                    }

                    if (_oobeSetupHelper.DeveloperSettings.IsCustomFeatureEnabled("ShowScreenNames"))
                    {
                        _owsWebContentVm.ScreenDetails = "Gotham:OobeUserOnb flow";
                        _owsWebContentVm.ShowScreenDetails = true;
                    }
                }

                _owsWebContentVm.ShellTitleBar = _oobeSetupHelper.ShellTitleBar;

                // Sets up the user session through the helper's connection helper. The logon
                // service is read from the content view model only after this await.
                await _owsWebContentVm.InitializeUserSession(_oobeSetupHelper.ConnectionHelper);

                // Routes the title bar's Cancel to CancelButtonHandler.
                _owsWebContentVm.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

                _logonService = _owsWebContentVm.LogonService;

                ShowCancelConfirmation = false;

                _owsWebContentVm.WaitingForData = false;

                _oobeSetupHelper.CurrentState = OobeProgressStates.User;

                // Example: OnErrorOkHandler sets ShowProgressRing to true. A retry with no
                // internet then waits 4000 ms, hides the ring and shows the error only if the
                // connection is still missing. A first call with the ring off shows the error at
                // once.
                if (!_oobeSetupHelper.ConnectionHelper.IsInternetAvailable())
                {
                    if (ShowProgressRing)
                    {
                        await Task.Delay(4000);
                        ShowProgressRing = false;
                        ShowInternetError = !_oobeSetupHelper.ConnectionHelper.IsInternetAvailable();
                    }
                    else
                    {
                        ShowInternetError = true;
                    }
                }
                else
                {
                    ShowInternetError = false;
                }

                if (!ShowInternetError)
                {
                    // If no active logon service exists, the user session is set up once more. If
                    // there is still none afterwards, the page shows the internet error.
                    if (LogonServiceActive.Instance == null)
                    {
                        await _owsWebContentVm.InitializeUserSession(_oobeSetupHelper.ConnectionHelper);
                        _logonService = _owsWebContentVm?.LogonService;
                    }

                    if (LogonServiceActive.Instance == null)
                    {
                        ShowInternetError = true;
                    }
                }

                // Reached only with internet and an active logon service. WaitingForData stays
                // true on the content view model while the session runs.
                if (!ShowInternetError)
                {
                    ShowProgressRing = false;
                    if (_owsWebContentVm != null)
                    {
                        _owsWebContentVm.WaitingForData = true;
                        _owsWebContentVm.ScreenDetails = "Gotham:OobeUserOnb:Start_UserOnboardingSession";
                    }

                    await UserOnboardingSession();

                    if (_owsWebContentVm != null)
                    {
                        _owsWebContentVm.WaitingForData = false;
                        _owsWebContentVm.ScreenDetails = $"Gotham:OobeUserOnb:End_UserOnboardingSession";
                    }
                    // The screen name carries the helper state left by UserOnboardingSession, for
                    // example Result_OwsUserCmplt after a completed session.
                    TrackerSingleton.Instance?.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "OobeOwsDonePage", $"Result_{_oobeSetupHelper.CurrentState}", TrackerSingleton.Instance.LocalContext);
                    TrackerSingleton.Instance?.PdsmqApi.FlushAsync(10000);

                    // Ending the session, going home and clearing the content view model all run
                    // together on the UI thread. The page shows, and reads the content view model,
                    // until going home has taken it away; then clearing the field means a later
                    // Initialize builds a new one.
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        _owsLib?.EndOwsSession();
                        if (_oobeSetupHelper != null)
                            await _oobeSetupHelper.GoHome(_oobeArgs);
                        _logger?.LogInfo(LogLevel.Verbose, "_owsWebContentVm set to null");
                        _owsWebContentVm = null;
                    });
                }
            }
            _logger?.LogExit("OobeUserOnboardingViewModel Initialize", true);
        }

        /// <summary>
        /// Retry path from the internet error. Turning the ring on before calling Initialize is
        /// what selects the delayed recheck there.
        /// </summary>
        public async Task OnErrorOkHandler()
        {
            if (_owsWebContentVm != null)
                _owsWebContentVm.WaitingForData = false;

            ShowProgressRing = true;
            SpinnerText = _resourceInstance.GetString("SpinnerInternet1/Text");

            await Initialize();
        }

        #region private fields
        /// <summary>
        /// Backing fields for the three notifying properties.
        /// </summary>
        private bool _showInternetError;
        private bool _showProgressRing;
        private string _spinnerText;
        private bool _useBrowserAuthenticator;

        /// <summary>
        /// Shared setup helper set by FirstTimeInit. It carries flow state, receives this page's
        /// results and holds the exit flag that IsFlowCancelled reads.
        /// </summary>
        private IXVEVO.ExtensionsVm.OobeSetup.Abstractions.IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Created on demand by FirstTimeInit or Initialize, and set to null at the end of a
        /// completed Initialize run.
        /// </summary>
        private OwsContentVm.OwsWebContentVm _owsWebContentVm;
        private bool _isFlowCancelled;
        private IOwsCommunication _owsLib;
        private string _lastProductStatusAsText = string.Empty;
        private string _lastOobeStatusAsText = string.Empty;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Event args from FirstTimeInit, passed to the session start and to GoHome.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;
        #endregion private fields
    }
}
