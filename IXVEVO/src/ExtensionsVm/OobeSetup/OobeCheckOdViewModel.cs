/*
 * Runs the setup page that checks onboarding. It finds or launches a bootstrap service through the
 * service manager, wraps it in an HpBootstrapVm, and reacts to what that service reports back.
 * Calls are expected in this order: the constructor, then FirstTimeInit to store the setup
 * arguments and helper, optionally SetCurrentWindow, then Initialize. Initialize builds four
 * callbacks, retries service discovery and calls InitService. InitService is serialized by a
 * static semaphore and skips its work once InitJwebDone is true. Service events, some callbacks
 * and DoneHandler move to other pages, and teardown goes through EndBootstrap, which dismisses
 * shown jweb services and clears the bootstrap state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CoreVm;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.ServiceRouting;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.AppTracking.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Page view model registered under PageId.OobeCheckOd. Most of its bool and string properties
    /// raise change notifications so the page can show the spinner, the error and printer modals,
    /// and the debug screen labels.
    /// </summary>
    public class OobeCheckOdViewModel : IXVEVO.ExtensionViewModels.CommonUi.CancelPageViewModel
    {
        #region Private Members

        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private readonly IOwsCommunication _owsLib;
        private readonly ILogHelper _logger;
        private readonly IDeveloperSettings _developerSettings;
        private readonly IHPSystemUtilities _hpSystemUtilities;
        private readonly IAppSettings _appSettings;
        private ILogonService _logonService;
        /// <summary>
        /// Backs WaitingForData. Initialize always finishes with it set to true, whichever branch
        /// it took.
        /// </summary>
        private bool _waitingForData;

        private IOobeSetupHelper _oobeSetupHelper;
        private bool _showInternetError;
        private OobeExtCommandEventArgs _oobeArgs;
        private IJWebPluginManager _jwebMgr;
        private bool _initJwebDone;
        private bool _loadJweb;
        private bool _loadBootstrap;       
        private bool _showSmbPrinterModal;
        private bool _showDeviceOfflineString;
        private bool _showUnrecoverableError;
        private string _lastError;
        private string _screenDetails;
        private bool _showScreenDetails;
        #endregion

        #region Constructors
        /// <summary>
        /// Checks every dependency except owsComm and switches the OD flow on. It initializes the
        /// shared UserOrgs only when UserOrgs reports it is not initialized yet and a logon service
        /// is present. The first log call runs before the null checks, which is why it uses the
        /// null-conditional form.
        /// </summary>
        public OobeCheckOdViewModel(IDeviceManager deviceManager, IOwsCommunication owsComm, IAppSettings appSettings, IHPSystemUtilities hpSystemUtilities, ILogHelper logger, IDeveloperSettings developerSettings) : base(PageId.OobeCheckOd)
        {      
            logger?.LogEnter("");

            WaitingForData = true;
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (hpSystemUtilities == null)
            {
                throw new ArgumentNullException(nameof(hpSystemUtilities));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (developerSettings == null)
            {
                throw new ArgumentNullException(nameof(developerSettings));
            }
            _deviceManager = deviceManager;
            _owsLib = owsComm;
            _logger = logger;
            _developerSettings = developerSettings;
            _appSettings = appSettings;
            _hpSystemUtilities = hpSystemUtilities;

            // Uses null-conditional access, so a missing owsComm gives a null logon service here
            // instead of throwing.
            _logonService = _owsLib?.LogonService;
            // Initialize does its bootstrap work only while this is true.
            UsingODFlow = true;
            _logger?.LogInfo(LogLevel.Debug, "Testing OD Flow");

            if (!UserOrgs.Initialized && owsComm.LogonService != null)
            {
                // Passes the Logger property, which returns the _logger assigned just above.
                UserOrgs.Initialize(owsComm.LogonService,_developerSettings ,Logger);
            }
        }

        #endregion

        #region Public Properties
        public bool UsingODFlow { get; set; }
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                _waitingForData = value;
                OnPropertyChanged(nameof(WaitingForData));
            }
        }

        public bool InitJwebDone
        {
            get
            {
                return _initJwebDone;
            }

            set
            {
                _initJwebDone = value;
                OnPropertyChanged(nameof(InitJwebDone));
            }
        }
        /// <summary>
        /// Logs only when the value actually changes. StartUpBootstrap sets it and EndBootstrap
        /// clears it.
        /// </summary>
        public bool LoadJWeb
        {
            get { return _loadJweb; }
            set {
                if (value != _loadJweb)
                    _logger?.LogInfo(LogLevel.Trace, ()=>$"LoadJWeb changed from {_loadJweb} to {value}");
                _loadJweb = value;
            }
        }

        public bool LoadBootstrap
        {
            get
            {
                return _loadBootstrap;
            }

            set
            {
                _loadBootstrap = value;
                OnPropertyChanged(nameof(LoadBootstrap));
            }
        }

        /// <summary>
        /// Cleared by DoneHandler together with the unrecoverable error flag and the offline flag.
        /// </summary>
        public bool ShowSmbPrinterModal
        {
            get
            {
                return _showSmbPrinterModal;
            }

            set
            {
                SetProperty(ref _showSmbPrinterModal, value, nameof(ShowSmbPrinterModal));
            }
        }

        /// <summary>
        /// Set only by the error modal callback, when the error code contains a specific marker,
        /// and cleared again by DoneHandler.
        /// </summary>
        public bool ShowDeviceOfflineString
        {
            get
            {
                return _showDeviceOfflineString;
            }

            set
            {
                SetProperty(ref _showDeviceOfflineString, value, nameof(ShowDeviceOfflineString));
            }
        }

        /// <summary>
        /// Set on the UI thread by the error modal callback, right after LastError receives the
        /// formatted message.
        /// </summary>
        public bool ShowUnrecoverableError
        {
            get
            {
                return _showUnrecoverableError;
            }

            set
            {
                SetProperty(ref _showUnrecoverableError, value, nameof(ShowUnrecoverableError));
            }
        }

        /// <summary>
        /// Holds the formatted resource text. It becomes null when the resource instance or the
        /// format string is missing.
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;
            }

            set
            {
                SetProperty(ref _lastError, value, nameof(LastError));
            }
        }

        /// <summary>
        /// Debug label text. Initialize writes it only when the ShowScreenNames custom feature is
        /// on, but both native-session paths of the event handler write it without checking
        /// ShowScreenDetails.
        /// </summary>
        public string ScreenDetails
        {
            get
            {
                return _screenDetails;
            }

            set
            {
                SetProperty(ref _screenDetails, value, nameof(ScreenDetails));
            }
        }

        /// <summary>
        /// Gate for the debug label. InitService, EndBootstrap and the duplicate-event path update
        /// ScreenDetails only while this is true.
        /// </summary>
        public bool ShowScreenDetails
        {
            get
            {
                return _showScreenDetails;
            }

            set
            {
                SetProperty(ref _showScreenDetails, value, nameof(ShowScreenDetails));
            }
        }

        /// <summary>
        /// Copied from the setup helper in Initialize. The error callback reads this copy for
        /// firmware data, while the no-plan callback and the service launch read the helper's
        /// device directly.
        /// </summary>
        public SmartAppDeviceDataContract CurrentDevice { get; set; }

        public ILogHelper Logger { get { return _logger; } }
        public IOwsCommunication OwsLib { get { return _owsLib; } }

        public OobeExtCommandEventArgs OobeArgs { get { return _oobeArgs; } }

        /// <summary>
        /// Created lazily by InitService and set back to null by EndBootstrap. Initialize tries to
        /// launch a bootstrap service only while this is null.
        /// </summary>
        public HpBootstrapVm BootstrapJweb { get; set; }

        /// <summary>
        /// Last error payload from the bootstrap service, enriched with fwVersion. It is sent with
        /// the error-screen and exit-setup click events and cleared by DoneHandler after going
        /// home.
        /// </summary>
        JObject OdEventError { get; set; } = null;

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so one permit is shared by every instance of this view model. Two InitService
        /// bodies therefore never run at the same time, even on separate instances.
        /// </summary>
        private static readonly SemaphoreSlim ensureSingleSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Window passed to LaunchServiceInstance. SetCurrentWindow has to run before Initialize
        /// for the launch to receive it; otherwise null is passed.
        /// </summary>
        Object _currentWindow { get; set; } = null;
        public void SetCurrentWindow(object current)
        {
            _currentWindow = current;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Set from a resource on the UI thread just before the bootstrap service lookup begins.
        /// </summary>
        public string SpinnerText
        {
            get => _spinnerText;
            set
            {
                _spinnerText = value;
                OnPropertyChanged(nameof(SpinnerText));
            }
        }
        string _spinnerText = null;

        // 1st time one time init after constructor. Sets up members needed for this class
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // Must run before Initialize, which uses _oobeArgs and _oobeSetupHelper without
            // checking them. It throws when the args, their setup helper or the OWS communication
            // object is missing. The args are stored before the later checks run, so a failed call
            // can leave them set.
            _logger?.LogEnter(nameof(FirstTimeInit));
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;

            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));

            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            // The error callback reads format strings through this instance with null-conditional
            // access.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            if (_owsLib == null)
            {
                throw new ArgumentNullException(nameof(_owsLib));
            }
            // The helper receives the OWS object and the session-creation permission from the
            // args, so later pages reached through GoToPage share them.
            _oobeSetupHelper.OwsLib = _owsLib;
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            _logger?.LogExit(nameof(FirstTimeInit));
        }

        //Initialize method for the view model
        public async Task Initialize(IJWebPluginManager jwebMgr = null)
        {
            // When the helper reports that setup is exiting, only the timestamps and data events
            // are recorded. Otherwise it prepares the title bar and requires jwebMgr. It marks the
            // StartOnbDir state and, only when internet is reported, builds the callbacks and
            // launches a bootstrap service if none is attached.
            _logger?.LogEnter("OobeCheckOdViewModel Initialize");
            long t1 = DateTime.Now.Ticks;
            // Reset to false at the start and set to true once the title bar is ready. If setup is
            // exiting, the check near the end turns it back on.
            WaitingForData = false;
            // Each stage brackets itself with Start_ and End_ timestamp entries and a matching
            // data-collection event. The names pair up, for example Start_CheckOdInit here and
            // End_CheckOdInit at the end of the method.
            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_CheckOdInit", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartCheckOdInit");

            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                if (_developerSettings.IsCustomFeatureEnabled("ShowScreenNames"))
                {
                    ScreenDetails = "Gotham:OobeCheckOD:Initializing bootstrap";
                    ShowScreenDetails = true;
                }
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

                CurrentDevice = _oobeSetupHelper.CurrentDevice;

                WaitingForData = true;
                _logger.LogInfo(LogLevel.Debug, () => $" CurrentState : { _oobeSetupHelper.CurrentState} CurrentDevice:{ _oobeSetupHelper.CurrentDevice}");
                if (UsingODFlow)
                {
                    if (jwebMgr == null)
                    {
                        throw new ArgumentNullException(nameof(jwebMgr));
                    }

                    _jwebMgr = jwebMgr;

                    _oobeSetupHelper.CurrentState = OobeProgressStates.StartOnbDir;

                    // With no connection helper, or no internet, nothing is launched and no event
                    // handler is attached. The method falls through to the closing timestamps.
                    if (_oobeSetupHelper.ConnectionHelper?.IsInternetAvailable("") == true)
                    {
                        // The flag is only logged. When the helper holds a device, it records the
                        // NoPlan stamp and moves to the OobeStartOws page on the UI thread;
                        // without a device it does nothing.
                        Action<bool> showNoPlanAction = flag =>
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"OD Flow: showNoPlanAction:{flag}");
                            if (_oobeSetupHelper.CurrentDevice != null)
                            {
                                _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("NoPlan", DateTime.Now.ToString("O") ?? ""));
                                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "NoPlan");
                                AsyncUiContext.Default.ExecuteOnUiThread(() =>
                                {
                                    _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                                });
                            }
                        };

                        // Builds the unrecoverable error modal. Example: data with reason X1 and
                        // the format text Error {0} give errorCode X1 and LastError Error X1. With
                        // null or empty data, errorString becomes the code and OdEventError is
                        // cleared.
                        Action<string, JObject> showErrorModalAction = (errorString, data) =>
                        {
                            string errorCode = string.Empty;
                            _logger?.LogInfo(LogLevel.Debug, () => $"OD Flow: showErrorModalAction:{errorString} data:{data}");
                            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OdErrModal", DateTime.Now.ToString("O") ?? ""));
                            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartOdErrModal");

                            if (data?.HasValues==true)
                            {
                                // Enumerating a JObject yields name and token pairs. Only the
                                // first reason property is taken as the code.
                                foreach (var i in data)
                                {
                                    if (i.Key == "reason")
                                    {
                                        errorCode = i.Value.ToString();
                                        break;
                                    }

                                }

                                if (CurrentDevice != null)
                                {
                                    var fwVersion = CurrentDevice.FirmwareVersion;
                                    var fwDate = CurrentDevice.FirmwareDate;
                                    // When no version string exists, the firmware date is
                                    // formatted with the d pattern and used instead.
                                    if (String.IsNullOrWhiteSpace(fwVersion))
                                    {
                                        fwVersion = fwDate.ToString("d");
                                    }

                                    // Changes the caller's JObject in place. data must not already
                                    // hold fwVersion, because JObject.Add rejects a duplicate
                                    // property name.
                                    data.Add("fwVersion", fwVersion);

                                }

                                OdEventError = data;

                            }
                            else
                            {
                                OdEventError = null;
                            }

                            if (string.IsNullOrWhiteSpace(errorCode))
                            {
                                errorCode = errorString;
                            }

                            string fmt = _resourceInstance?.GetString("UnrecoverableOdErrorCodeFmt/Text");
                            // If the resource text has no {0} placeholder, it is shown unchanged
                            // and the error code does not appear in it.
                            if (fmt?.Contains("{0}") == true)
                            {
                                fmt = fmt.Replace("{0}", errorCode);
                            }

                            AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                LastError = fmt;
                                ShowUnrecoverableError = true;
                                // Runs on the UI thread with the final errorCode. A code
                                // containing this marker also switches on the offline text.
                                if (errorCode.Contains("EBS00P0010"))
                                {
                                    ShowDeviceOfflineString = true;
                                }
                            });
                            // Reported after the UI update is posted, with either the enriched
                            // payload or null.
                            DataCollector.Instance.ClickEventAction(ClickEvent.ODErrorScreen, CardType.Unknown,OdEventError);
                            _logger?.LogInfo(LogLevel.Debug, "OD Flow: end showErrorModalAction");
                        };

                        // Only logs; no modal is shown for this case.
                        Action<string> showBlockingModalAction = jumpid =>
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"OD Flow: showBlockingModalAction:{jumpid}");
                            _logger?.LogInfo(LogLevel.Debug, "OD Flow: end showBlockingModalAction");
                        };

                        // Tears down the bootstrap and goes home on the UI thread. The posted call
                        // is not awaited, so the End_OdGoHome stamp is added without waiting for
                        // it.
                        Action<string> showGoHomeAction = jumpid =>
                        {
                            _logger?.LogInfo(LogLevel.Debug, () => $"OD Flow: showGoHomeAction:{jumpid}");
                            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OdGoHome", DateTime.Now.ToString("O") ?? ""));
                            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartOdGoHome");
                            AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                EndBootstrap();
                                WaitingForData = false;
                                _oobeSetupHelper.GoHome(_oobeArgs);
                            });
                            _logger?.LogInfo(LogLevel.Debug, "OD Flow: end showGoHomeAction");
                            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_OdGoHome", DateTime.Now.ToString("O") ?? ""));
                            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndOdGoHome");
                        };

                        // Launches only when no wrapper exists yet. If one is left from an earlier
                        // run, only the event subscription below is refreshed.
                        if (BootstrapJweb == null)
                        {
                            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_LoadBs", DateTime.Now.ToString("O") ?? ""));
                            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartLoadBs");
                            _logger?.LogInfo(LogLevel.Debug, $"OD Flow: BootstrapJweb is null ");
                            AsyncUiContext.Default.ExecuteOnUiThread(() => SpinnerText = _resourceInstance.GetString("OdOnboardingSpinner/Text"));
                            if (_owsLib != null)
                            {
                                // A controller already attached to the OWS object is not looked up
                                // or launched again; that case is only logged.
                                if (_owsLib.BootstrapController == null)
                                {
                                    var bcallSrInit = false;
                                    // first time through oobe-v2 initializes our JWebPluginManager, but the check OD Vm runs first and gets
                                    // the BootstrapController.  In that case we need to init the Service Router since Swagger is dependent on it.
                                    if (jwebMgr != null && !jwebMgr.IsJWebInitializationDone)
                                    {
                                        jwebMgr.InitServiceRouter();
                                        bcallSrInit = true;
                                        _logger?.LogInfo(LogLevel.Debug, $"ServiceManager InitServiceRouter done");
                                    }

                                    // Up to five lookups: --retries >= 0 holds for 4, 3, 2, 1 and
                                    // 0, so the loop runs five times unless success or a break
                                    // ends it. One 200 ms pause comes before the first pass, and
                                    // another follows each pass where services were listed but the
                                    // controller was not.
                                    int retries = 5;
                                    bool success = false;
                                    await Task.Delay(200);
                                    while (!success && --retries >= 0)
                                    {

                                        // Each pass asks the service manager again for its
                                        // supported services.
                                        var supportedServices = await ServiceManager.ServiceManagerActive.Instance.GetSupportedServices(true);
                                        if (supportedServices != null && supportedServices.Count > 0)
                                        {
                                            _logger?.LogInfo(LogLevel.Verbose,
                                                () => $"ServiceManager.GetSupportedServices:{(supportedServices != null && supportedServices.Count() > 0 ? string.Join(", ", supportedServices.Select(t => t.Key ?? "")) : null)}");
                                        }
                                        else
                                        {
                                            _logger?.LogError("ServiceManager GetSupportedServices is null");
                                        }

                                        if (supportedServices != null)
                                        {
                                            // On key and value pairs, FirstOrDefault returns a
                                            // default pair with a null Key when nothing matches,
                                            // and the next check tests for that.
                                            var bootstrapcontroller = supportedServices.FirstOrDefault(s => s.Key == "BootstrapController");
                                            if (bootstrapcontroller.Key != null)
                                            {
                                                // Set as soon as the controller is listed, so the
                                                // loop ends after this pass even if the launch below
                                                // fails. Only a missing device clears it again.
                                                success = true;
                                                // first attempt to find the existing bootstrap service in case it's running already
                                                var svcInstance = ServiceManager.ServiceManagerActive.Instance.GetServiceInstance(bootstrapcontroller.Key);
                                                if (svcInstance == null)
                                                {
                                                    var swaggerSpecUrl = bootstrapcontroller.Value.Manifest.Url;

                                                    // The app instance id comes from the helper, or from
                                                    // the tracker's deployed id when the helper has
                                                    // none.
                                                    var alpacaGuid = _oobeSetupHelper.AlpacaGuid;
                                                    if (String.IsNullOrEmpty(alpacaGuid))
                                                    {
                                                        alpacaGuid = await TrackerSingleton.GetAppDeployedUuid();
                                                    }
                                                    var options = new Dictionary<string, object>
                                                    {
                                                        { "odId", CommonConventionsPerServer.Singleton.ONBOARDINGAGENT_CLIENT_ID },
                                                        {"appInstanceId", alpacaGuid },
                                                };

                                                    // Extra options are added only for a known device
                                                    // that is not network connected and has a known
                                                    // business model. Example: a Flex model with offer 2
                                                    // adds bizModel Flex and offer 2. Any other known
                                                    // model is sent as E2E.
                                                    if (_oobeSetupHelper.CurrentDevice != null)
                                                    {
                                                        if (!_oobeSetupHelper.CurrentDevice.IsNetworkConnected)
                                                        {
                                                            if (_oobeSetupHelper.PrinterBizModel != BizModelEnum.NoInfo)
                                                            {
                                                                string printerBizModel = string.Empty;
                                                                if (_oobeSetupHelper.PrinterBizModel == BizModelEnum.Flex)
                                                                {
                                                                    printerBizModel = "Flex";   // should match value of HpEndpointTypes::flex from OWS
                                                                }
                                                                else
                                                                {
                                                                    printerBizModel = "E2E";     // should match value of HpEndpointTypes::serialized from OWS
                                                                }

                                                                int printerBizModelOffer = _oobeSetupHelper.PrinterBizModelOffer;

                                                                options.Add("bizModel", printerBizModel);
                                                                options.Add("offer", printerBizModelOffer);

                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without a device the launch is abandoned: success
                                                        // is cleared and the loop exits, which leads to the
                                                        // home page below.
                                                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "CurrentDeviceNull");
                                                        success = false;
                                                        break;
                                                    }

                                                    // JWebPresentationVm is registered as the
                                                    // presentation delegate under this name and is also
                                                    // passed to the launch call.
                                                    ServiceManager.ServiceManagerActive.Instance.RegisterServicePresentationDelegate(JWebPresentationVm.Instance, "OnboardingCenter");

                                                    svcInstance = ServiceManager.ServiceManagerActive.Instance.LaunchServiceInstance(bootstrapcontroller.Key,
                                                        options, null, _currentWindow,JWebPresentationVm.Instance);
                                                }
                                                if (svcInstance == null)
                                                {
                                                    _logger?.LogError("LaunchServiceInstance BootstrapController failed");
                                                }
                                                else
                                                {
                                                    // Stored on the OWS object before InitService runs,
                                                    // which lets EndBootstrap find the controller later
                                                    // and unregister its handlers. InitService receives
                                                    // it together with the four callbacks and
                                                    // allowSelectDevForOD set to true.
                                                    _owsLib.BootstrapController = svcInstance;
                                                    await InitService(_owsLib.BootstrapController, _oobeSetupHelper.CurrentDevice, jwebMgr, showNoPlanAction, showErrorModalAction, showBlockingModalAction, showGoHomeAction, true);
                                                    _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_LoadBs", DateTime.Now.ToString("O") ?? ""));
                                                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndLoadBs");
                                                }


                                            }
                                            else
                                            {
                                                _logger?.LogError("BootstrapController not found in SupportedServices");
                                                // delay, try again, and resolve the JTransport Url Resolver once again
                                                // delay and check again since OWSMANAGER may not have been fully initialized
                                                await Task.Delay(200);
                                                // in the adv reg test environment it does not map the hostnames to ip addresses so we need to do
                                                // the SetJTransUrlResolver again
                                                if (!bcallSrInit && jwebMgr != null)
                                                {
                                                    jwebMgr.InitServiceRouter();
                                                    bcallSrInit = true;
                                                    _logger?.LogInfo(LogLevel.Debug, $"ServiceManager InitServiceRouter done 2");
                                                }
                                            }
                                        }
                                    }

                                    // Reached after five misses, after every lookup returned null,
                                    // or after a missing device. The page clears InitJwebDone and
                                    // sends the user home.
                                    if (!success)
                                    {
                                        if (_oobeSetupHelper.CurrentDevice == null)
                                            _logger?.LogError("***CurrentDevice is null, going Home***", true);
                                        else
                                            _logger?.LogError("***GetSupportedServices does not contain BootstrapController***", true);

                                        InitJwebDone = false;
                                        _oobeSetupHelper.GoHome(_oobeArgs);
                                    }

                                }
                                else
                                {
                                    _logger?.LogError($"_owsLib.BootstrapController is NOT null");
                                }
                            }
                            else
                            {
                                _logger?.LogError($"_owsLib is null");
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Debug, ()=>$"OD Flow: BootstrapJweb != null InitJwebDone:{InitJwebDone} WaitingForData:{WaitingForData}");
                        }

                        // The handler is attached only after a successful InitService. Removing it
                        // before adding it keeps repeated Initialize calls from attaching it
                        // twice.
                        if (InitJwebDone)
                        {
                            _owsLib.ServiceEventReceived -= CheckOdVm_ServiceEventReceived;
                            _owsLib.ServiceEventReceived += CheckOdVm_ServiceEventReceived;
                        }
                    }                    
               }
            }

            if (!WaitingForData)
            {
                WaitingForData = true;      // try getting the jweb screen back
            }

            _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_CheckOdInit", DateTime.Now.ToString("O") ?? ""));
            DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndCheckOdInit");

            _logger?.LogTiming($"OobeCheckOdViewModel Initialize local done at:", t1);
            _logger?.LogExit("OobeCheckOdViewModel Initialize");
        }

        public async Task InitService(ServiceInstance service, SmartAppDeviceDataContract currentDevice, IJWebPluginManager jwPluginMgr, Action<bool> showNoPlanAction, Action<string, JObject> showErrorModalAction, Action<string> showBlockingModalAction, Action<string> showGoHomeAction, bool allowSelectDevForOD = false)
        {
            // Waits for the shared semaphore first. The InitJwebDone check then lets a later
            // caller return without work once an earlier call has succeeded. The finally block
            // releases the permit on that early return too.
            await ensureSingleSemaphore.WaitAsync();
            bool done = false;

            long t1 = DateTime.Now.Ticks;
            try
            {
                if (InitJwebDone)
                    return;

                _logger?.LogEnter(() => $"service:{service != null} jwPluginMgr:{jwPluginMgr != null}");

                _logger?.LogInfo(LogLevel.Error, ()=>$"SendTimingData start local InitService current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - t1).TotalSeconds} s");

                // A wrapper kept from an earlier attempt is reused. Its callbacks are therefore
                // the ones passed when it was created, not the ones passed to this call.
                if (BootstrapJweb == null)
                {
                    _logger?.LogInfo(LogLevel.Debug, $"creating HpBootstrapVm");
                    BootstrapJweb = new HpBootstrapVm(Logger, _developerSettings, _deviceManager, _appSettings, _hpSystemUtilities.SystemInfo, _hpSystemUtilities, showNoPlanAction, showErrorModalAction, showBlockingModalAction, showGoHomeAction);
                }
                else
                {
                    _logger?.LogInfo(LogLevel.Debug, $"using old HpBootstrapVm");
                }

                if (BootstrapJweb != null)
                {
                    // InitJwebDone mirrors the wrapper's result, so a false result lets a later
                    // call try again.
                    done = await BootstrapJweb.InitService(service, _oobeSetupHelper.ShellTitleBar, _resourceInstance, null, _developerSettings, jwPluginMgr, allowSelectDevForOD);
                    InitJwebDone = done;

                    if (ShowScreenDetails)
                    {
                        ScreenDetails = "Gotham:OobeCheckOD:done Initializing bootstrap";

                    }
                }

            }
            finally
            {
                ensureSingleSemaphore.Release();
                _logger?.LogExit(() => $"done={done} ");
                _logger?.LogInfo(LogLevel.Error, ()=>$"SendTimingData end local InitJweb current:{DateTime.Now.ToString("O")} local:{new TimeSpan(DateTime.Now.Ticks - t1).TotalSeconds} s");
            }

        }


        /// <summary>
        /// Handles service events from the OWS object. Two sender names are acted on, and any other
        /// sender only produces timing logs. The event data is kept only when it is a
        /// string-to-object dictionary; otherwise null is passed on in the args.
        /// </summary>
        public void CheckOdVm_ServiceEventReceived(Object sender, Object e)
        {
            _logger?.LogEnter(()=>$"sender:{sender} e:{e}");
            long t1 = DateTime.Now.Ticks;
            _logger?.LogInfo(LogLevel.Error, ()=>$"SendTimingData start local CheckOdVm_ServiceEventReceived current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - t1).TotalSeconds} s");

            var options = e as Dictionary<string, object>;

            if (sender.ToString() == "owsc-ntv-yeti-activation")
            {
                if (!_oobeSetupHelper.OdNativeStageLaunched)
                {
                    _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_NtvYetiSession", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartNtvYetiSession");
                    // Hands the event data to the next page through the shared args.
                    _oobeArgs.additionalArgs = options;
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ScreenDetails = "Gotham:OobeCheckOD:Start_NtvYetiSession";
                        _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                    });
                    // Set after navigation is posted. Both sender paths check this same flag, so
                    // whichever event arrives first wins and later ones are only logged.
                    _oobeSetupHelper.OdNativeStageLaunched = true;
                }
                else
                {
                    _logger?.LogError("OdNativeStageLaunched is true so not doing it again");
                    if (ShowScreenDetails)
                    {
                        AsyncUiContext.Default.ExecuteOnUiThread(() =>
                        {
                            ScreenDetails = "Gotham:OobeCheckOD:DUPStart_NtvYetiSession";
                        });
                    }
                }
            }
            else if (sender.ToString() == "app-ntv-exitoobe")
            {
                if (!_oobeSetupHelper.OdNativeStageLaunched)
                {
                    _oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_NtvExitOobeSession", DateTime.Now.ToString("O") ?? ""));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartNtvExitOobeSession");
                    _oobeArgs.additionalArgs = options;
                    // Only this path records LaunchFrom and ends the bootstrap before leaving the
                    // page.
                    _oobeArgs.LaunchFrom = "app-ntv-exitoobe";
                    _logger?.LogInfo(LogLevel.Verbose, () => $"_oobeArgs.additionalArgs:{(options != null && options.Count() > 0 ? string.Join(", ", options.Select(t => t.Key + ":[" + t.Value.ToString() + "]")) : null)}");
                    AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ScreenDetails = "Gotham:OobeCheckOD:Start_NtvExitOobeSession";
                        EndBootstrap();
                        _oobeSetupHelper.GoToPage(PageId.OobeStartOws, _oobeArgs);
                    });
                    _oobeSetupHelper.OdNativeStageLaunched = true;
                }
                else
                {
                    _logger?.LogError("OdNativeStageLaunched is true so not doing it again");
                }
            }
            _logger?.LogInfo(LogLevel.Error, ()=>$"SendTimingData end local CheckOdVm_ServiceEventReceived current:{DateTime.Now.ToString("O")} local:{new TimeSpan(DateTime.Now.Ticks - t1).TotalSeconds} s"); ; ;
            _logger?.LogTiming($"CheckOdVm_ServiceEventReceived ", t1);
            _logger?.LogExit(()=>$"options:{options} ");
        }
        /// <summary>
        /// Only switches LoadJWeb on; it launches nothing itself.
        /// </summary>
        public void StartUpBootstrap()
        {
            _logger?.LogEnter("");
            LoadJWeb = true;
            _logger?.LogExit(() => $"LoadJWeb={LoadJWeb}");
        }
        /// <summary>
        /// Teardown used by the go-home callback, the exit-setup event and DoneHandler. Steps run
        /// in this order: shown services are dismissed, the controller's handlers are unregistered
        /// and the OWS object drops the controller, then the wrapper's page goes to about:blank
        /// before the wrapper is dropped.
        /// </summary>
        public void EndBootstrap()
        {
            _logger?.LogEnter("");

            if (ShowScreenDetails)
            {
                AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    ScreenDetails = "Gotham:OobeCheckOD:EndBootstrap";
                });
            }

            LoadJWeb = false;
            // Dismisses the current service again and again until the presentation reports no jweb
            // UI, so stacked services close one by one. The loop ends only when DismissService
            // clears ShowJWebUi.
            while (JWebPresentationVm.Instance.ShowJWebUi)
            {
                _logger?.LogInfo(LogLevel.Verbose, () => $"Dismissing service {JWebPresentationVm.Instance.CurrentServiceId} with data:null");
                JWebPresentationVm.Instance.DismissService(JWebPresentationVm.Instance.CurrentServiceId, JWebPresentationVm.Instance.CurrentWebView, null);
            }

            // _jwebMgr is set only by Initialize in the OD flow, so handlers are unregistered only
            // after that has run. The controller reference is cleared either way.
            if (_owsLib.BootstrapController != null)
            {
                if (_jwebMgr != null)
                {
                    _jwebMgr.UnregisterEventHandlers(_owsLib.BootstrapController);
                }

                _owsLib.BootstrapController = null;
            }

            if (BootstrapJweb != null)
            {
                BootstrapJweb.JWebPageUri = "about:blank";
                BootstrapJweb = null;
            }

            // Clearing this lets a later InitService call do its work again instead of returning
            // early.
            InitJwebDone = false;
            _logger?.LogExit(() => $"LoadJWeb={LoadJWeb} ");
        }


        /// <summary>
        /// Exit-setup button path. It hides all three modal flags and reports the click with the
        /// current error payload before that payload is cleared. Then it tears down and goes home
        /// on the UI thread, and unlike the callbacks it awaits that work.
        /// </summary>
        public async Task DoneHandler()
        {
            ShowSmbPrinterModal = false;
            ShowUnrecoverableError = false;
            ShowDeviceOfflineString = false;
            DataCollector.Instance.ClickEventAction(ClickEvent.ODErrorExitSetupButton,CardType.Unknown,OdEventError);

            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                EndBootstrap();
                WaitingForData = false;
                OdEventError = null;
                _oobeSetupHelper.GoHome(_oobeArgs);
            });
        }
        #endregion

        #region Private Helpers
        #endregion
    }
}
