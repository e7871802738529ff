using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    /// <summary>
    /// Spinner ids of ChangeSpinnerText.
    /// </summary>
    public enum SpinnerState
    {
        SettingUpSession = 2
    }

    /// <summary>
    /// Response codes of the network diagnostics answers, as CreateCompletedEventFromStringResponseResult
    /// records them in an OwsEvent.
    /// </summary>
    public static class ResultCode
    {
        public const int Operation_Successful = 200;
        public const int AccessDenied = 403;
        public const int Io_Error = 500;
        /// <summary>
        /// The data valve refused the answer (StringResponseResult.AdditionalData holds ErrorDataValve).
        /// </summary>
        public const int DataValveError = -2;
    }

    /// <summary>
    /// The application strings of the OWS web content module.
    /// </summary>
    internal static class ResourceHelper
    {
        public static AppResourceStrings AppResources { get; } = new AppResourceStrings();

        internal class AppResourceStrings
        {
            public string CreatingSession => ResourceModule.GetRegisteredInstance(ResourceModuleId.OwsWebContent)?.GetString("CreatingSession/Text");
        }
    }

    public partial class OwsWebContentVm : BindableBase
    {
        private string _stateMessage;

        public string StateMessage
        {
            get => _stateMessage;
            set => SetProperty(ref _stateMessage, value);
        }

        /// <summary>
        /// Prepares a printer session for the device: the communication layer gets the device and the
        /// connection, the session data and the logon service are set up, the app settings are read and
        /// the kind of printer (CDM, CDM cloud service, Gen2) is taken from the set-up helper.
        /// </summary>
        public async Task Initialize(SmartAppDeviceDataContract currentDevice, IConnectionHelper connectionHelper)
        {
            _logger?.LogEnter(() => $"Initialize device:{currentDevice?.ModelName}");
            InitializeTimers();
            CurrentDevice = currentDevice;
            ConnectionHelper = connectionHelper;
            _plsPlatform = currentDevice?.PlsPlatform;

            _owsLib.CurrentDevice = currentDevice;
            _owsLib.ConnectionHelper = connectionHelper;
            if (_owsLib.SessionData == null)
            {
                await _owsLib.InitializeSessionData();
            }
            _sessionData = _owsLib.SessionData;

            await InitializeLogonService();
            await LoadAppSettings();

            var setupHelper = OobeArgs?.OobeSetupHelper;
            IsCdmPrinter = setupHelper?.IsCdmPrinter ?? false;
            IsCdmCloudServicePrinter = currentDevice != null
                && await _deviceManager.DeviceOperationService.IsCdmCloudServiceSupported(currentDevice, force: false);
            IsGen2orUcdePrinter = IsCdmPrinter || IsCdmCloudServicePrinter;
            if (setupHelper != null)
            {
                setupHelper.IsCdmCloudServicePrinter = IsCdmCloudServicePrinter;
            }
            if (_sessionData?.nonData != null)
            {
                _sessionData.nonData.isCdmCloudServicesSupported = IsCdmCloudServicePrinter;
                _sessionData.nonData.isGen2orUcdePrinter = IsGen2orUcdePrinter;
            }
            _logger?.LogExit(() => $"IsCdmPrinter:{IsCdmPrinter} IsCdmCloudServicePrinter:{IsCdmCloudServicePrinter} IsGen2orUcdePrinter:{IsGen2orUcdePrinter}");
        }

        /// <summary>
        /// Prepares a user onboarding session: the connection, the user session data and the logon
        /// service.
        /// </summary>
        public async Task InitializeUserSession(IConnectionHelper connectionHelper)
        {
            _logger?.LogEnter();
            InitializeTimers();
            ConnectionHelper = connectionHelper;
            _owsLib.ConnectionHelper = connectionHelper;
            if (_userSessionData == null)
            {
                await _owsLib.InitializeUserSessionData();
                _userSessionData = _owsLib.UserSessionData;
            }
            await InitializeLogonService();
            await LoadAppSettings();
            _logger?.LogExit(() => $"logon service:{_logonService != null}");
        }

        private async Task InitializeLogonService()
        {
            if (_logonService == null)
            {
                _logonService = await _owsLib.InitializeLogonService();
            }
            if (_logonService != null && !UserOrgs.Initialized)
            {
                UserOrgs.Initialize(_logonService, _developerSettings, Logger);
            }
        }

        /// <summary>
        /// The set-up service is polled again every time a timer of the loop fires.
        /// </summary>
        private void InitializeTimers()
        {
            if (_timerDelegate == null)
            {
                _timerDelegate = OnGetActionsTimer;
            }
            if (_stoptimerDelegate == null)
            {
                _stoptimerDelegate = OnGetActionsTimer;
            }
        }

        private async void OnGetActionsTimer(object state)
        {
            var sessionUrl = IsUserSession ? _userSessionUrl : _sessionUrl;
            if (!string.IsNullOrWhiteSpace(sessionUrl) && !_noRemainingActions)
            {
                try
                {
                    await AddCommandsToPendingActions(sessionUrl);
                }
                catch (Exception ex)
                {
                    _logger?.LogException("OnGetActionsTimer", ex);
                }
            }
        }

        /// <summary>
        /// True for a CDM printer that the set-up platform names gen2Yeti.
        /// </summary>
        public bool CheckIfIsYetiPrinter()
        {
            return string.Equals(CurrentDevice?.PlsPlatform ?? _plsPlatform, "gen2Yeti", StringComparison.Ordinal);
        }

        /// <summary>
        /// The exit stage started by the native exit-OOBE service: its onboarding context gives the
        /// first-print document and the activities that follow set-up.
        /// </summary>
        public async Task StartExitOobeStage()
        {
            _logger?.LogEnter();
            var options = _owsLib.NtvExitOobeInstance?.ServiceOptions;
            if (options != null)
            {
                ParseExitOobePostOwsActivities(JObject.FromObject(options));
                CurrentState = OobeOwsState.EndSession;
            }
            else
            {
                _logger?.LogError("no exit oobe service context");
                CurrentState = OobeOwsState.Error;
            }
            await Task.CompletedTask;
            _logger?.LogExit(() => $"CurrentState:{CurrentState}");
        }

        /// <summary>
        /// Runs the exit actions the service sent, each on its own task, even when the flow was
        /// cancelled, and returns when all of them have ended.
        /// </summary>
        public void PerformExitActivities(object sender, object e)
        {
            _logger?.LogEnter(() => $"exit actions:{_exitActionCommands?.Queue.Count}");
            if (_exitActionCommands == null)
            {
                return;
            }
            var sessionUri = IsUserSession ? _userSessionUrl : _sessionUrl;
            while (_exitActionCommands.Queue.TryDequeue(out var exitAction))
            {
                var action = exitAction;
                var t = Task.Run(() => PerformTasksInParallel(sessionUri, action, true));
                _exitActionCommands.QueueTasks.Add(t);
                _exitActionCommands.UpdateDetails(action, t, TaskStatusEnum.queued);
            }
            try
            {
                Task.WaitAll(_exitActionCommands.QueueTasks.ToArray());
            }
            catch (AggregateException ex)
            {
                _logger?.LogException("PerformExitActivities", ex);
            }
            var done = UpdateExitActionsCompletedThreadCount();
            _logger?.LogExit(() => $"exit actions done:{done}");
        }

        /// <summary>
        /// Reads what the printer session needs from the printer: the mandatory identity or
        /// configuration and status, then fills the app and host that the session takes from the
        /// user session data, then the secure-by-default steps. A data valve refusal while
        /// reading sets ErrorDataValve.
        /// </summary>
        private async Task<bool> PopulateInitialData(bool isPostOobe)
        {
            _logger?.LogEnter(() => $"PopulateInitialData poobe:{isPostOobe}");
            bool succeeded = await GetMandatoryDataFromPrinter();
            if (succeeded && !IsFlowCancelled)
            {
                await PopulateUserSession(OobeArgs.AlpacaId, OwsSetupOnboardingType.printerSetup, null, isPostOobe);
                await DoSecureByDefaultTasks(isPostOobe);
            }
            else if (_isDataValveError)
            {
                CurrentState = OobeOwsState.ErrorDataValve;
            }
            _logger?.LogExit(() => $"PopulateInitialData {succeeded}");
            return succeeded;
        }

        /// <summary>
        /// Fills the user session data for its creation: the app and host, the app instance id, the
        /// onboarding type and the feature of the tile that started it.
        /// </summary>
        private async Task PopulateUserSession(string alpacaId, OwsSetupOnboardingType onBoardingType, string sortId = null, bool isPostOobe = false)
        {
            _logger?.LogEnter(() => $"PopulateUserSession type:{onBoardingType} tile:{sortId} poobe:{isPostOobe}");
            if (_userSessionData == null)
            {
                await _owsLib.InitializeUserSessionData();
                _userSessionData = _owsLib.UserSessionData;
            }
            if (_userSessionData == null)
            {
                _logger?.LogError("no user session data");
                return;
            }

            await FillSetupData(_userSessionData.setupApp, _userSessionData.setupHost);
            _userSessionData.setupApp.appInstanceID = alpacaId;
            _userSessionData.setupApp.onboardingType = onBoardingType.ToString();
            _userSessionData.oobe = !isPostOobe;
            if (CurrentDevice != null)
            {
                _userSessionData.deviceOnNetwork = CurrentDevice.IsNetworkConnected;
                _userSessionData.setupApp.connectivityToDevice = CurrentDevice.IsNetworkConnected ? OwsConnectivityToDeviceEnum.network.ToString() : OwsConnectivityToDeviceEnum.USB.ToString();
            }
            var feature = typeof(OwsUserFeatures).GetProperties().FirstOrDefault(p => string.Equals(p.Name, sortId, StringComparison.OrdinalIgnoreCase));
            feature?.SetValue(_userSessionData.features, true);
            if (!string.IsNullOrWhiteSpace(_logonService?.AccessCode))
            {
                _userSessionData.user.authz_access_token = _logonService.AccessCode;
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Up to 10 reads of the product information. The container is handed on after every
        /// successful read; in valve mode a read without ProductConfigDyn text counts as failed.
        /// </summary>
        private async Task<bool> GetProductConfigDynFromPrinter(Action<ProductInfoContainer> setProductInfo)
        {
            // The container is filled by the callback passed to GetProductInfo. It may still be
            // null after a successful call, hence the null check.
            var container = (ProductInfoContainer)null;
            var ok = false;

            // Up to 10 attempts, with i counting from 9 down to 0. The loop ends early on success
            // or on cancellation; a cancelled flow returns the last ok value.
            for (var i = 9; i >= 0 && !ok && !IsFlowCancelled; i--)
            {
                ok = await _deviceManager.DeviceOperationService.GetProductInfo(CurrentDevice, c => container = c, _valve);
                if (ok)
                {
                    // setProductInfo is called on every successful read, even one rejected just
                    // below, so the caller keeps the most recent container.
                    setProductInfo(container);
                    // In valve mode a read with no ProductConfigDyn text counts as a failure and
                    // is retried. If all attempts end like this, the method returns false.
                    if (string.IsNullOrWhiteSpace(container?.ProductConfigDynAsString) && _valve)
                    {
                        ok = false;
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Writes the app's name and version into the printer's OOBE configuration during set-up,
        /// when the printer has one.
        /// </summary>
        private async Task SetAppNameConfigInfo(bool isPostOobe)
        {
            _logger?.LogEnter(() => $"SetAppNameConfigInfo poobe:{isPostOobe}");
            OobeConfigContainer config = null;
            if (!isPostOobe && await _deviceManager.DeviceOperationService.CheckOobeComplete(CurrentDevice, c => config = c))
            {
                _isSetOobeConfigAppInfoNeeded = config?.IsOobeConfigSupported == true;
                if (_isSetOobeConfigAppInfoNeeded)
                {
                    _isSetOobeConfigAppInfoNeeded = !await _deviceManager.DeviceOperationService.SetOobeConfigAppInfo(CurrentDevice, _hpSystemUtilities.SystemInfo?.GetAppName(), _appVersion);
                }
            }
            _logger?.LogExit(() => $"SetAppNameConfigInfo still needed:{_isSetOobeConfigAppInfoNeeded}");
        }

        /// <summary>
        /// The internet connectivity check (network diagnostics) is asked of CDM printers.
        /// </summary>
        private bool IsIccCheckSupportedPrinter()
        {
            return IsCdmPrinter;
        }

        /// <summary>
        /// The event of a network diagnostics answer: its status code, or DataValveError when the data
        /// valve refused it. Null without an answer.
        /// </summary>
        private OwsEvent CreateCompletedEventFromStringResponseResult(StringResponseResult response)
        {
            if (response == null)
            {
                return null;
            }
            return new OwsEvent
            {
                Method = "GET",
                Path = response.Request,
                Protocol = OwsEventProtocol.CDM,
                ResponseCode = response.AdditionalData != null && response.AdditionalData.ContainsKey("ErrorDataValve") ? ResultCode.DataValveError : response.StatusCode,
                ResponseHeaders = response.Headers,
                Description = "icc check",
                ResponsePayload = response.Content,
                Details = response.Error
            };
        }

        private static bool IsResultCodeEnumDataValveError(int? responseCode)
        {
            return responseCode == ResultCode.DataValveError;
        }

        /// <summary>
        /// The printer answers the check before the upload with 503 when the portal cannot be reached
        /// yet.
        /// </summary>
        private static bool ResultCodeIsOkFor503(int? responseCode)
        {
            return responseCode == 503;
        }

        /// <summary>
        /// The printer answers the upload check with 512 when nothing was to be uploaded.
        /// </summary>
        private static bool ResultCodeIsOkFor512(int? responseCode)
        {
            return responseCode == 512;
        }

        /// <summary>
        /// Sends again a completion that could not be delivered. It stays in the failed queue until
        /// the service has it.
        /// </summary>
        private async Task PerformFailedReportCompletion(OwsFailedActionComplete failedActionComplete)
        {
            _logger?.LogEnter(() => $"PerformFailedReportCompletion {failedActionComplete?.Command?.command} {failedActionComplete?.Result}");
            object session = IsUserSession ? (object)_userSessionData : _sessionData;
            if (await _owsLib.SetActionCompletion(failedActionComplete.Command, failedActionComplete.Result, session, IsUserSession))
            {
                failedActionComplete.StillOpen = false;
            }
            else
            {
                _actionCommands.FailedQueue.Enqueue(failedActionComplete);
            }
            _logger?.LogExit(() => $"still open:{failedActionComplete.StillOpen}");
        }

        /// <summary>
        /// A printer session without user onboarding: no user session, no login page.
        /// </summary>
        private void setDefaultSessionState()
        {
            IsUserSession = false;
            ShowLoginValueProp = false;
        }

        /// <summary>
        /// The printer's ePrint settings and the optional data of the printer session.
        /// </summary>
        private async Task getHardwareDetails()
        {
            if (_sessionData?.device == null)
            {
                return;
            }
            await GetEprintSettingsFromPrinter(_sessionData.device);
            await GetOptionalDataFromPrinter();
        }

        /// <summary>
        /// The claim postcard and fingerprint are fetched into the user session, from where the
        /// printer session takes them.
        /// </summary>
        private async Task fetchPostcard()
        {
            if (_userSessionData == null)
            {
                return;
            }
            if (_userSessionData.device == null)
            {
                _userSessionData.device = new OwsDevice();
            }
            await GetPostcard(_userSessionData.device);
            await GetFingerPrint(_userSessionData.device);
        }
    }
}
