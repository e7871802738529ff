/*
 * Backs the proxy setup page of the out-of-box setup flow: it reads the device's proxy settings
 * into ProxyInfo, checks what the user enters, and writes the settings back to the device.
 * FirstTimeInit must run first, because it stores the event args and setup helper that Initialize
 * and every handler dereference. Initialize fills ProxyInfo through the device operation service,
 * and SetProxyButtonHandler validates the six-item tuple before calling SetProxyInfo and moving on
 * through NextButtonHandler. When a device call fails, ShowNonIccFail or ShowLostConnectionError
 * is raised, depending on whether the printer connection is still available. PrinterFailureHandler
 * clears that flag and, on Retry, replays the step recorded in _currentState.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeProxySetupViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Current view states.
        /// </summary>
        private enum CurrentStates
        {
            /// <summary>
            /// Initialize is the first member, so it is the zero default that _currentState starts
            /// with. A Retry then reruns Initialize until another state is recorded.
            /// </summary>
            Initialize,
            Back,
            Apply            
        }

        /// <summary>
        /// Records which step a Retry in PrinterFailureHandler replays. SetProxyButtonHandler sets
        /// it to Apply and NextButtonHandler(true) sets it to Back; nothing here sets it back to
        /// Initialize.
        /// </summary>
        private CurrentStates _currentState;

        /// <summary>
        /// Stored by FirstTimeInit and handed to every GoToPage call.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;

        /// <summary>
        /// Taken from the setup helper in Initialize. When it is null, Initialize skips reading,
        /// and SetProxyButtonHandler still passes it as is to SetProxyInfo.
        /// </summary>
        private DeviceDataContract _currentDevice;

        private IOobeSetupHelper _oobeSetupHelper;

        private readonly ILogHelper _logger;

        private readonly IDeviceManager _deviceManager;

        #region Public Properties

        /// <summary>
        /// Show Manual Input Prompt
        /// </summary>
        private bool _showManualProxy;
        public bool ShowManualProxy
        {
            get { return _showManualProxy; }
            set { SetProperty(ref _showManualProxy, value); }
        }

        /// <summary>
        /// Show Automatic Input Prompt
        /// </summary>
        private bool _showAutoProxy;
        public bool ShowAutoProxy
        {
            get { return _showAutoProxy; }
            set { SetProperty(ref _showAutoProxy, value); }
        }

        /// <summary>
        /// Proxy Address Validation Error
        /// </summary>
        private bool _isAddressInvalid;
        public bool IsAddressInvalid
        {
            get { return _isAddressInvalid; }
            set { SetProperty(ref _isAddressInvalid, value); }
        }

        /// <summary>
        /// Proxy Port Validation Error
        /// </summary>
        private bool _isPortInvalid;
        public bool IsPortInvalid
        {
            get { return _isPortInvalid; }
            set { SetProperty(ref _isPortInvalid, value); }
        }

        /// <summary>
        /// Proxy Password Validation Error
        /// </summary>
        private bool _isPasswordInvalid;
        public bool IsPasswordInvalid
        {
            get { return _isPasswordInvalid; }
            set { SetProperty(ref _isPasswordInvalid, value); }
        }

        /// <summary>
        /// Proxy Username Validation Error
        /// </summary>
        private bool _isUserNameInvalid;
        public bool IsUserNameInvalid
        {
            get { return _isUserNameInvalid; }
            set { SetProperty(ref _isUserNameInvalid, value); }
        }

        /// <summary>
        /// Error Modal
        /// </summary>
        private bool _showErrorModal;
        public bool ShowErrorModal
        {
            get { return _showErrorModal; }
            set { SetProperty(ref _showErrorModal, value); }
        }

        /// <summary>
        /// Proxy Info Container
        /// </summary>
        private NetAppsInfoContainer _proxyInfo = new NetAppsInfoContainer();
        public NetAppsInfoContainer ProxyInfo
        {
            get { return _proxyInfo; }
            set { SetProperty(ref _proxyInfo, value); }
        }

        /// <summary>
        /// Show Printer Connection Failure
        /// </summary>
        private bool _showNonIccFail;
        /// <summary>
        /// Raised when a device call fails while IsPrinterConnectionAvailable still reports true;
        /// ShowLostConnectionError covers the false case.
        /// </summary>
        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set { SetProperty(ref _showNonIccFail, value); }
        }

        /// <summary>
        /// Show Lost Connection Failure
        /// </summary>
        private bool _showLostConnectionError;
        public bool ShowLostConnectionError
        {
            get
            {
                return _showLostConnectionError;
            }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        /// <summary>
        /// Username Validation Error Message
        /// </summary>
        private bool _isUsernameErrorMsg;
        /// <summary>
        /// Set only together with IsUserNameInvalid when the name exceeds 127 characters, so the
        /// view can tell a too-long name from an empty one.
        /// </summary>
        public bool IsUsernameErrorMsg
        {
            get
            {
                return _isUsernameErrorMsg;
            }
            set { SetProperty(ref _isUsernameErrorMsg, value); }
        }

        /// <summary>
        /// Password Validation Error Message
        /// </summary>
        private bool _isPasswordErrorMsg;
        public bool IsPasswordErrorMsg
        {
            get
            {
                return _isPasswordErrorMsg;
            }
            set { SetProperty(ref _isPasswordErrorMsg, value); }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceManager">Device manager</param>
        /// <param name="logger">Logger</param>
        public OobeProxySetupViewModel(
            IDeviceManager deviceManager,
            ILogHelper logger) : base(PageId.OobeProxySetup) 
        {
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// First Time Initialization
        /// </summary>
        /// <param name="oobeArgs">OobeArgs</param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            _logger?.LogEnter();
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            // The args are stored before the helper is checked, so they stay assigned even when
            // the check below throws.
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }
            //Set IOobeSetupHelper and OobeArgs for settings view(s)
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
            // Copies the session permission from the args onto the shared helper, which later
            // pages reach through HelperObject.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            _logger?.LogExit();
        }

        /// <summary>
        /// Settings view initializer.
        /// </summary>
        /// <returns></returns>
        public async Task Initialize()
        {
            _logger?.LogEnter();
            //Workaround for losing update to the second screen, if make this method asycn
            await Task.Delay(0);
            // Reads the helper through _oobeArgs, the same object FirstTimeInit stored in
            // _oobeSetupHelper. Without FirstTimeInit this dereferences a null field.
            _currentDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;
            if (null != _currentDevice)
            {
                bool result;
                try
                {
                    // Each local keeps its default unless the service calls the matching callback.
                    // For example, if only the on/off callback runs, ProxyInfo gets an empty
                    // server, port 0 and empty credentials.
                    bool proxyOn = false;
                    result = false;
                    string proxyServer = string.Empty;
                    string proxyUsername = string.Empty;
                    string proxyPassword = string.Empty;
                    UInt16 proxyPort = 0;
                    result = await _deviceManager.DeviceOperationService.GetProxyInfo(_currentDevice,
                        (value) => 
                        { 
                            proxyOn = value; 
                        }, 
                        (value) => 
                        { 
                            proxyServer = value; 
                        }, 
                        (value) => 
                        { 
                            proxyPort = value; 
                        }, 
                        (value) => 
                        { 
                            proxyUsername = value; 
                        }, 
                        (value) => 
                        { 
                            proxyPassword = value; 
                        });

                    // The user name and password are left out of this log line.
                    _deviceManager.Logger?.LogInfo($"DeviceOperationService GetProxyInfo Succeeded: {result}, proxyOn: {proxyOn}, proxyServer: {proxyServer}, proxyPort: {proxyPort}");

                    // A false result raises an error flag but does not stop the copy below, so
                    // ProxyInfo still receives whatever the callbacks delivered or the defaults.
                    if (!result)
                    {
                        if(await _oobeSetupHelper.IsPrinterConnectionAvailable())
                        {
                            ShowNonIccFail = true;
                        }
                        else
                        {
                            ShowLostConnectionError = true;
                        }
                    }

                    ProxyInfo.ProxySupportOn = proxyOn;
                    ProxyInfo.ProxyServer = proxyServer;
                    ProxyInfo.Port = proxyPort;
                    ProxyInfo.UserName = proxyUsername;
                    ProxyInfo.Password = proxyPassword;

                    // The properties are changed on the existing instance and never pass through
                    // the ProxyInfo setter, so the change notice is raised explicitly for bindings
                    // to refresh.
                    OnPropertyChanged(nameof(ProxyInfo));
                }
                catch(Exception ex)
                {
                    // A thrown error uses the same connection split as a false result, but
                    // ProxyInfo is left untouched.
                    if(await _oobeSetupHelper.IsPrinterConnectionAvailable())
                    {
                        ShowNonIccFail = true;
                    }
                    else
                    {
                        ShowLostConnectionError = true;
                    }
                    _logger?.LogException($"{nameof(OobeProxySetupViewModel)}.{nameof(Initialize)}()", ex);
                }
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Handles the response from a failure prompt. isLostConnection chooses which flag to
        /// clear, and values is used only when an Apply is replayed. Any response other than Retry
        /// navigates to the page that NextSeahawkPage picks for this page and that response.
        /// </summary>
        public void PrinterFailureHandler(PageSubId resp, Tuple<string, string, bool, bool, string, string> values, bool isLostConnection)
        {
            if(isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            else
            {
                ShowNonIccFail = false;
            }
            if (resp == PageSubId.Retry)
            {
                if (_currentState == CurrentStates.Initialize)
                {
                    // Initialize is awaited inside a lambda that runs on the UI thread, so its
                    // property updates happen there.
                    AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        await Initialize();
                    });
                }
                else if (_currentState == CurrentStates.Apply)
                {
                    SetProxyButtonHandler(values);
                }
                else
                {
                    // Reached for the Back state; navigation is retried without the back flag, and
                    // the state stays Back.
                    NextButtonHandler();
                }
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(PageId.OobeProxySetup, resp), _oobeArgs);
            }
        }

        /// <summary>
        /// Next Button Click Event
        /// </summary>
        public void NextButtonHandler(bool backButtonClicked = false)
        {
            // The back flag only records the Back state for a retry; the page is chosen the same
            // way as for Next.
            if (backButtonClicked)
            {
                _currentState = CurrentStates.Back;
            }

            var nextPageId = _oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None);
            // When the helper answers with the offline alert, the lost-connection flag is raised
            // instead of navigating, so PrinterFailureHandler can retry this step.
            if (nextPageId == PageId.OobeOfflineAlert)
            {
                ShowLostConnectionError = true;
            }
            else
            {
                _oobeSetupHelper.GoToPage(nextPageId, _oobeArgs);
            }
        }

        /// <summary>
        /// SetProxy Button Click Event
        /// </summary>
        public async void SetProxyButtonHandler(Tuple<string, string, bool, bool, string, string> values)
        {
            // Set before anything else so a Retry replays this apply with the same tuple.
            _currentState = CurrentStates.Apply;
            _logger?.LogEnter();
            //proxy setting value
            string proxyServer = values.Item1;
            string proxyPort = values.Item2;
            bool proxyOn = values.Item3;
            bool authOn = values.Item4;
            string proxyUsername = values.Item5;
            string proxyPassword = values.Item6;

            //error code
            IsAddressInvalid = false;
            // All flags are reset so errors from an earlier attempt do not linger.
            IsPortInvalid = false;
            IsPasswordInvalid = false;
            IsUserNameInvalid = false;
            IsUsernameErrorMsg = false;
            IsPasswordErrorMsg = false;

            // validation check for proxy address                 
            if (!String.IsNullOrEmpty(proxyServer))
            {
                //max length of proxy
                if(proxyServer.Length > 127)
                {
                    // The length check does not stop the pattern checks below; either one alone
                    // marks the address invalid.
                    IsAddressInvalid = true;
                }

                // match IPV4 address validation               
                string ipv4 = @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
                if (!Regex.Match(proxyServer, ipv4).Success)
                {
                    // match URL name validation               
                    string urlName = @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$";
                    if (!Regex.Match(proxyServer, urlName).Success)
                    {
                        IsAddressInvalid = true;
                    }
                }
            }
            else
            {
                IsAddressInvalid = true;
            }

            // validation check for port
            UInt16 port = 0;
            // When the proxy is off, the port text is ignored and port stays 0 for SetProxyInfo.
            // When it is on, "8080" gives 8080, "70000" fails to parse as a UInt16, and "0" parses
            // but is rejected.
            if (proxyOn)
            {
                if (!UInt16.TryParse(proxyPort, out port))
                {
                    IsPortInvalid = true;
                }
                else
                {
                    if (port == 0)
                    {
                        IsPortInvalid = true;
                    }
                }
            }

            // validation check for username and password
            if (authOn)
            {
                if (String.IsNullOrEmpty(proxyUsername))
                {
                    IsUserNameInvalid = true;
                }
                else if (proxyUsername.Length > 127)
                {
                    IsUsernameErrorMsg = true;
                    IsUserNameInvalid = true;
                }

                if (String.IsNullOrEmpty(proxyPassword))
                {
                    IsPasswordInvalid = true;
                }
                else if (proxyPassword.Length > 127)
                {
                    IsPasswordErrorMsg = true;
                    IsPasswordInvalid = true;
                }
            }

            bool proxyResult = false;
            // With the proxy off, the values are sent without regard to the validation flags. With
            // it on, address, port, user name and password must pass.
            if (!proxyOn || (proxyOn && !IsAddressInvalid && !IsPortInvalid && !IsUserNameInvalid && !IsPasswordInvalid))
            {
                bool result;
                try
                {
                    // The parsed port is sent, not the raw text from the tuple.
                    result = await _deviceManager.DeviceOperationService.SetProxyInfo(_currentDevice, proxyOn, proxyServer, port, proxyUsername, proxyPassword);
                }
                catch (Exception ex)
                {
                    // A thrown error is treated like a failed apply.
                    _logger?.LogException($"{nameof(OobeProxySetupViewModel)}.{nameof(SetProxyButtonHandler)}()", ex);
                    result = false;
                }
                proxyResult = result;

                if (!proxyResult)
                {
                    // Same connection split as in Initialize: the non-ICC failure if the printer
                    // is reachable, lost connection otherwise.
                    if (await _oobeSetupHelper.IsPrinterConnectionAvailable())
                    {
                        ShowNonIccFail = true;
                    }
                    else
                    {
                        ShowLostConnectionError = true;
                    }
                }
                else
                {
                    //Move to next page
                    NextButtonHandler();
                }
            }
            else if (IsAddressInvalid == true || IsPortInvalid == true || IsUserNameInvalid == true || IsPasswordInvalid == true)
            {
                //Triggers error modal to appear
                ShowErrorModal = true;
            }

            // proxyResult stays false when validation blocked the call, as well as when the apply
            // failed.
            _logger?.LogExit(() => $"proxyResult: {proxyResult}");
        }
    }

}
