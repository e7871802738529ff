/*
 * Drives the setup page where the user decides whether the printer may use the internet during
 * out-of-box setup. FirstTimeInit must run first: it stores the setup helper and event args that
 * every later method reads. Initialize reads the printer's setup status and caches the
 * internet-allowed flag, and RightButtonHandler uses that flag to decide whether an opt-in write
 * is needed before moving on. SetInternetConnectionOptin writes the opt-in and then either
 * navigates or raises a lost-connection overlay, whose answer LostConnectionHandler acts on.
 * HandleSkip cancels setup on the device and follows the skip path, and WaitingForData is the busy
 * flag all of them share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeConnectToInternetViewModel : CancelPageViewModel
    {
        #region member variables
        OobeExtCommandEventArgs _oobeArgs;
        IOobeSetupHelper _oobeSetupHelper;
        readonly IDeviceManager _deviceManager;
        readonly ILogHelper _logger;
        /// <summary>
        /// Only the status callback in Initialize writes this flag. It stays false if Initialize
        /// has not run, if the IsHpPlusPrinter branch was taken, or if the callback never fires,
        /// and in each of those cases RightButtonHandler falls through to writing the opt-in.
        /// </summary>
        bool allowsInternetDuringOobe;
        bool _waitingForData;
        /// <summary>
        /// Set by SetInternetConnectionOptin when the next page would be the offline alert, and
        /// cleared by LostConnectionHandler before it acts on the user's answer.
        /// </summary>
        bool _showLostConnectionError;

        #endregion

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set
            {
                SetProperty(ref _waitingForData, value);
            }
        }

        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set
            {
                SetProperty(ref _showLostConnectionError, value);
            }
        }

        /// <summary>
        /// Passed as Valve in the options of both status reads in this class; nothing here changes
        /// it.
        /// </summary>
        bool _valve = true;

        public Dictionary<string, string> WifiData = new Dictionary<string, string>();
        public Dictionary<string, string> EthernetData = new Dictionary<string, string>();

        public OobeConnectToInternetViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeChoiceScreen)
        {
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// Must be called before Initialize or any handler, since they all dereference _oobeArgs
        /// and _oobeSetupHelper. A null argument or a null helper throws before HelperObject and
        /// ExtensionEventArgs are assigned.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null) {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null) {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;

            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }


        /// <summary>
        /// WaitingForData is raised at entry and cleared in the finally block, so an exception from
        /// the status read is logged and the busy state still ends. Being async void, the method
        /// cannot be awaited, so callers may run while the read is still pending.
        /// </summary>
        public async void Initialize()
        {
            bool success;
            WaitingForData = true;
            bool setupComplete = false;
            bool softwareSetupComplete = false;
            JsonResponseResult resp = null;
            ClientCoordination coordination = default(ClientCoordination);

            try
            {
            SmartAppDeviceDataContract currDevice = _oobeSetupHelper.CurrentDevice;
            bool? isHpPlus = await _oobeSetupHelper.IsHpPlusPrinter();
            // A null result is handled like false and goes to the status read instead of skipping
            // ahead.
            if (isHpPlus.HasValue && isHpPlus.Value) {
                // assume hpplus and print-to-email is not allowed, so don't need to store it here in allowsInternetDuringOobe
                _logger?.LogInfo(LogLevel.Info, "IXVEVO+ Printer, Moving to AFU or Download screen");
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None), _oobeArgs);
            } else {
                // The service reports each value through its own callback, which writes into a
                // local variable or field. Of those values, only allowsInternetDuringOobe is used
                // after this method returns, and resp only chooses the log message below.
                success = await _oobeSetupHelper.DeviceManager.DeviceOperationService
                .GetCdmSetupStatus(currDevice,
                    // jsonResp
                    jsonResp => { resp = jsonResp; },
                    // setupComplete
                    sc => { setupComplete = sc; },
                    // softwareSetupComplete
                    ssc => { softwareSetupComplete = ssc; },
                    // coordination
                    coord => { coordination = coord; },
                    // allowsInternetDuringOobe
                    ai => { allowsInternetDuringOobe = ai; },
                    new DeviceOperationOptions() { Valve = _valve }
                    );


                _logger?.LogInfo(LogLevel.Info, () => string.Format("GetCdmSetupStatus() -  success: {0}, allowsInternetDuringOobe: {1}", success, allowsInternetDuringOobe));

                // None of these branches changes any state; they only record whether the status
                // came back with a response, with no response (logged as LEDM) or not at all
                // (logged as SOL).
                if (success)
                {
                    if (resp != null)
                    {
                        _logger?.LogInfo(LogLevel.Info, () => string.Format("{0} {1}", resp?.Request, resp?.StatusCode));
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Info, "GetCdmSetupStatus() succeeded, but response was null. Assuming LEDM");
                    }
                }
                else// not success
                {
                    _logger?.LogInfo(LogLevel.Info, "GetCdmSetupStatus() failed outright, Assuming SOL");
                }
                
                _logger?.LogInfo(LogLevel.Info, () => string.Format("allowsInternetDuringOobe: {0}, ", allowsInternetDuringOobe) +
                    string.Format("IsCdmFirmwareUpdateServiceSupported: {0} ", currDevice.IsCdmFirmwareUpdateServiceSupported));
            }            
            }
            catch (Exception e)
            {
                _logger?.LogException("Initialize", e);
            }
            finally
            {
                WaitingForData = false;
            }
        }

        /// <summary>
        /// With pairing checked and internet not yet allowed, the opt-in is written as true. If it
        /// is already allowed, the page moves straight on. With pairing unchecked, client
        /// coordination is revoked first and navigation follows the Skip sub-page path.
        /// </summary>
        public async Task RightButtonHandler(bool isPairingChecked)
        {
            WaitingForData = true;
            if (isPairingChecked)
            {
                if(!allowsInternetDuringOobe)
                {
                    await SetInternetConnectionOptin(true);
                }
                // SetInternetConnectionOptin navigates or raises the lost-connection overlay itself,
                // so this navigates only when no write was needed. WaitingForData is left set here.
                else
                {
                    _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None), _oobeArgs);
                }
            }
            else
            {
                await _oobeSetupHelper.RevokeClientCoordination();
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId,PageSubId.Skip), _oobeArgs);
            }
        }

        /// <summary>
        /// The authentication session is cleared before the write. The three nulls leave those
        /// setup fields out of the request, and optin is sent as the internet-during-setup value. A
        /// thrown exception is logged and leaves succeeded false, and navigation below runs
        /// whatever the result.
        /// </summary>
        public async Task<bool> SetInternetConnectionOptin(bool optin)
        {
            _logger?.LogEnter();

            DeviceAuthentication?.ClearAuthenticationSession();
            WaitingForData = true;
            bool succeeded = false;

            try
            {
                succeeded = await _deviceManager.DeviceOperationService.SetCdmSetupStatus(
                    _oobeArgs.OobeSetupHelper.CurrentDevice,
                    jsonResp => { _logger?.LogInfo(LogLevel.Info, () => string.Format("{0} {1}", jsonResp?.Request, jsonResp?.StatusCode)); },
                    null, null, null, optin
                );
                if (!succeeded)
                {
                    _logger?.LogInfo(LogLevel.Info, "SetCdmSetupStatus(setInternetConnectionDuringOobeAllowed) failed. Assuming LEDM");
                }
            }
            catch (Exception e)
            {
                _logger?.LogException("SetCdmSetupStatus(setInternetConnectionDuringOobeAllowed)", e);
            }

            WaitingForData = false;
            // The helper is written back into the args and HelperObject so that the next page
            // receives the same helper state.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            PageId nextPage = _oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None);
            // If the next page would be OobeOfflineAlert, the view stays on this page and shows
            // the overlay instead of navigating, leaving the retry to LostConnectionHandler.
            if(nextPage == PageId.OobeOfflineAlert)
            {
                ShowLostConnectionError = true;
            }
            else
            {
                _oobeSetupHelper.GoToPage(nextPage, _oobeArgs);
            }

            _logger?.LogExit(() => string.Format("succeeded: {0}", succeeded));

            return succeeded;
        }

        /// <summary>
        /// Retry repeats the opt-in write, which can raise the overlay again. Any other answer is
        /// passed as the sub-page to NextSeahawkPage, keyed from OobeProxySetup rather than from
        /// this page.
        /// </summary>
        public async void LostConnectionHandler(PageSubId resp)
        {
            ShowLostConnectionError = false;
            if (resp == PageSubId.Retry)
            {
                await SetInternetConnectionOptin(true);
            }
            else
            {
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(PageId.OobeProxySetup, resp), _oobeArgs);
            }
        }

        /// <summary>
        /// The status is read again with a null callback for the internet flag, so
        /// allowsInternetDuringOobe is not touched. A successful read with a response leads to a
        /// setup-status write with ClientCoordination.Cancel. A null response or a failed read sets
        /// the onboarding state to OffNotSetup instead.
        /// </summary>
        public async Task HandleSkip()
        {
            _logger?.LogEnter();
            DeviceAuthentication?.ClearAuthenticationSession();
            WaitingForData = true;

            SmartAppDeviceDataContract currDevice = _oobeArgs.OobeSetupHelper.CurrentDevice;

            bool setupComplete = false;
            bool softwareSetupComplete = false;
            JsonResponseResult resp = null;
            ClientCoordination coordination = default(ClientCoordination);

            bool succeeded = await _oobeSetupHelper.DeviceManager.DeviceOperationService.GetCdmSetupStatus(currDevice,
                    // jsonResp
                    jsonResp => { resp = jsonResp; },
                    // setupComplete
                    sc => { setupComplete = sc; },
                    // softwareSetupComplete
                    ssc => { softwareSetupComplete = ssc; },
                    // coordination
                    coord => { coordination = coord; },
                    null, // allowsInternetDuringOobe
                    new DeviceOperationOptions() { Valve = _valve }
                );

            _logger?.LogInfo(LogLevel.Info, () => string.Format("GetCdmSetupStatus() -  succeeded: {0}", succeeded));

            if (succeeded)
            {
                if (resp != null)
                {
                    // The callback overwrites resp, so the log line below reports this write's
                    // request and status code, not the earlier read's.
                    succeeded = await _oobeSetupHelper.DeviceManager.DeviceOperationService.SetCdmSetupStatus(currDevice,
                        jsonResp => { resp = jsonResp; },
                        ClientCoordination.Cancel,
                        null,
                        true,
                        false);
                    _logger?.LogInfo(LogLevel.Info, () => string.Format("SetCdmSetupStatus() succeeded: {0}, {1} {2}", succeeded, resp?.Request, resp?.StatusCode));
                }
                else
                {
                    succeeded = await _oobeSetupHelper.DeviceManager.DeviceOperationService.SetLedmIotPortalOnboardingState(
                        currDevice, IOTPortalOnboardingStateEnum.OffNotSetup); 
                    _logger?.LogInfo(LogLevel.Info, () => "SetLedmIotPortalOnboardingState() succeeded: " + succeeded);
                }
            }
            else // not success
            {
                // assume SOL
                succeeded = await _oobeSetupHelper.DeviceManager.DeviceOperationService.SetLedmIotPortalOnboardingState(
                    currDevice, IOTPortalOnboardingStateEnum.OffNotSetup);
                _logger?.LogInfo(LogLevel.Info, () => "SetLedmIotPortalOnboardingState() succeeded: " + succeeded);
            }
            

             // Navigation takes the Skip path whatever value succeeded holds; the result is only
             // logged.
             WaitingForData = false;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.Skip), _oobeArgs);

            _logger?.LogExit(() => string.Format("succeeded: {0}", succeeded));
        }
    }
}
