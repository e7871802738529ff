/*
 * Runs the secure-by-default steps of printer setup and prepares and creates a user onboarding
 * session with the OWS service. DoSecureByDefaultTasks runs each device call in a fixed order: the
 * force-authentication timestamp, then language and country, then SetAppNameConfigInfo, then the
 * CDM constraints read. It wraps each call in start and end entries in SaveTimeStamps, a UI event,
 * and an optional ScreenDetails update. GetEprintSettingsFromPrinter stores the printer's ePrint
 * settings in _platformIdentifier, the device's ePrintConfigDyn and the session registration
 * state. FillSetupData and CopySetUpAppAndHost describe the app and host and copy that description
 * into session data. CreateUserSession serializes _userSessionData and tries up to three times to
 * create the session, keeping its id and URLs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Foundation;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Auth;

using IXVEVO.DataCollection;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json.Linq;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Ows;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        #region Methods

        /// <summary>
        /// An OperationCanceledException from any step is logged and skips the remaining steps
        /// without being rethrown, and LogExit still runs. Any other exception propagates and skips
        /// LogExit.
        /// </summary>
        private async Task DoSecureByDefaultTasks(bool isPostOobe)
        {
            _logger.LogEnter();
            try
            {
                // The round-trip "O" format keeps full precision, so each Start_ and End_ pair in
                // SaveTimeStamps gives the duration of its step.
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_SetTimestampToForceAuthentication", DateTime.Now.ToString("O")));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                    "/", "StartForceAuthentication", null, null, null);
                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:Start_SetTimestampToForceAuthentication");
                }

                await SetTimestampToForceAuthentication();

                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_SetTimestampToForceAuthentication", DateTime.Now.ToString("O")));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                    "/", "EndForceAuthentication", null, null, null);
                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:End_SetTimestampToForceAuthentication");
                }

                // Language and country are set only for CDM printers; other printers go straight
                // to the cancellation check.
                if (IsCdmPrinter)
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_SetLanguageCountry", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartSetLanguageCountry", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:Start_SetLanguageCountry");
                    }

                    await SetLanguageCountryIfApplicable();

                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_SetLanguageCountry", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndSetLanguageCountry", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:End_SetLanguageCountry");
                    }
                }

                // This is the only cancellation check here, so the timestamp and language steps
                // above run even when the flow is already cancelled.
                if (!IsFlowCancelled)
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_SetAppNameConfigInfo", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartSetAppNameConfigInfo", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:Start_SetAppNameConfigInfo");
                    }

                    await SetAppNameConfigInfo(isPostOobe);

                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_SetAppNameConfigInfo", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndSetAppNameConfigInfo", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:End_SetAppNameConfigInfo");
                    }
                }

                // This step reads the IsPostOobe property; the isPostOobe argument is used only by
                // SetAppNameConfigInfo.
                if (!IsPostOobe)
                {
                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_GetCdmSystemConfigurationConstraints", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01",
                        "/", "StartGetCdmConstraints", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:Start_GetCdmSystemConfigurationConstraints");
                    }

                    // The callback writes these captured locals, which are read only after the
                    // awaited call returns.
                    JObject setCdmSystemConstraints = null;
                    JsonResponseResult constraintsResult = null;
                    await _deviceManager.DeviceOperationService.GetCdmSystemConfigurationConstraints(
                        CurrentDevice,
                        (value) =>
                        {
                            setCdmSystemConstraints = value?.FilteredJson;
                            constraintsResult = value;
                        },
                        new DeviceOperationOptions
                        {
                            Valve = _valve,
                        });

                    // Only a non-null filtered JSON replaces cdmSystemConstraints, so a failed or
                    // empty read leaves any earlier value in place.
                    if (setCdmSystemConstraints != null)
                    {
                        _logger?.LogInfo(() => $"cdmSystemConstraints-{setCdmSystemConstraints}");
                        _sessionData.device.cdmSystemConstraints = setCdmSystemConstraints;
                    }

                    // With _valve set, a response whose FilteredContent is null or empty is
                    // recorded as an OWS GET event against the constraints path.
                    if (_valve && constraintsResult != null)
                    {
                        if (string.IsNullOrEmpty(constraintsResult?.FilteredContent))
                        {
                            await AddOwsEvent(constraintsResult, "GET", OwsEventProtocol.HTTP, "com.hp.cdm.service.system.version.1/constraints");
                        }
                    }

                    OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_GetCdmSystemConfigurationConstraints", DateTime.Now.ToString("O")));
                    DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndGetCdmConstraints", null, null, null);
                    if (ShowScreenDetails)
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(() => ScreenDetails = "Gotham:OobeWebContent:End_GetCdmSystemConfigurationConstraints");
                    }
                }
            }
            catch (OperationCanceledException oce)
            {
                _logger?.LogException(() => "caught exception userCanceled " + oce.Message + " ", oce);
            }

            _logger.LogExit();
        }

        /// <summary>
        /// The request will only be made on enterprise, ov4, and 4.8 printer devices 
        /// </summary>
        async Task SetTimestampToForceAuthentication()
        {
            _logger.LogEnter();

            // This call must come first because it sets the IsCdmOnlyPrinter flag read on the next
            // line. CDM-only printers skip the timestamp request.
            await OobeArgs.OobeSetupHelper.CheckIfCdmOnlyPrinter(CurrentDevice, _deviceManager);
            if (!OobeArgs.OobeSetupHelper.IsCdmOnlyPrinter)
            {
                try
                {
                    // A cancellation here is logged and swallowed, so the caller goes on to its
                    // next steps. Other exceptions reach the caller.
                    await _deviceManager.DeviceOperationService.SetTimeStamp(CurrentDevice, null);
                }
                catch (OperationCanceledException oce)
                {
                    _logger.LogException(() => "caught exception userCanceled " + oce.Message + " ", oce);
                }
            }

            _logger.LogExit();
        }

        /// <summary>
        /// returns true if success otherwise false
        /// </summary>
        async Task<bool> GetEprintSettingsFromPrinter(OwsDevice device, Action<StringResponseResult> setResult=null)
        {
            // Returns the device call's result, except that it is forced to false when _valve is
            // set and settings arrive without their raw text.
            _logger?.LogEnter();
            bool succeeded = false;
            EprintSettingsContainer setEPrintSettingsContainer = null;
            // The empty default counts as missing text in the success check below.
            string setEprintConfigAsText = String.Empty;
            // GetEprintSettings reports the parsed container and the raw text through two separate
            // callbacks and returns its own success flag.
            succeeded = await _deviceManager.DeviceOperationService.GetEprintSettings(
                CurrentDevice,
                value =>
                {
                    setEPrintSettingsContainer = value;
                },
                tree =>
                {
                    setEprintConfigAsText = tree;
                },
                valve: _valve);

            // The success path needs all three: the call succeeded, a container arrived and the
            // raw text is non-empty.
            if (succeeded && setEPrintSettingsContainer != null && !string.IsNullOrEmpty(setEprintConfigAsText))
            {
                if(
                    setEPrintSettingsContainer.PlatformId == PlatformIdentifierEnum.blazer &&
                    await _deviceManager.DeviceOperationService.IsCdmCloudServiceSupported(CurrentDevice, force:false))
                {
                    // Blazer is a special case because it never migrates. Always keep the cloud session when
                    // connecting through a cloud communication session. This will prevent the removal of the cloud session.
                    CurrentDevice.PlatformIdSpecified = false;
                }

                // The platform id and the base64-encoded raw text are stored even for Blazer,
                // after the PlatformIdSpecified adjustment above.
                _platformIdentifier = MapToOwsString(setEPrintSettingsContainer.PlatformId.ToString());
                device.ePrintConfigDyn = Converters.ToBase64String(setEprintConfigAsText);
                // An unknown registration state leaves the previously stored state unchanged.
                if (setEPrintSettingsContainer.RegistrationState != EPrintRegistrationState.unknown)
                {
                    _sessionData.nonData.registrationState = MapToOwsString(setEPrintSettingsContainer.RegistrationState.ToString());
                }
                
            }
            else if (_valve && setEPrintSettingsContainer != null && string.IsNullOrEmpty(setEprintConfigAsText))
            {
                // Written for Nessie Connect
                succeeded = false;
                // The container's LastError is passed to the optional setResult callback; with no
                // callback the failure shows only in the return value.
                setResult?.Invoke(setEPrintSettingsContainer?.LastError);
            }
            else if (IsCdmCloudServicePrinter)
            {
                // In this fallback, cloud-service printers are labelled blazer while succeeded
                // keeps the value GetEprintSettings returned.
                _platformIdentifier = PlatformIdentifierEnum.blazer.ToString();
            }

            _logger?.LogExit(() => $"_platformIdentifier:{_platformIdentifier} registrationState:{_sessionData.nonData.registrationState}");
            return succeeded;
        }

        /// <summary>
        /// do all the processes to boot an entry point 
        /// </summary>
        private async Task<bool> DoUserOnboardingSession(bool isPostOobe = false)
        {
            // With no logon service nothing runs and false is returned. Otherwise the method
            // returns true once StartUserOnboardingSession finishes, and exceptions from it
            // propagate.
            if (_logonService == null)
            {
                return false;
            }

            _logger?.LogEnter(() => String.Format("DoUserOnboardingSession poobe:{0}", isPostOobe));
            // These ticks are the base for the elapsed seconds in both timing logs: near zero at
            // the start, the session's duration at the end.
            var current = DateTime.Now.Ticks;
            _logger?.LogInfo(LogLevel.Debug_1,
                    () => $"SendTimingData start local DoUserOnboardingSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - current).TotalSeconds} s");
            CurrentState = OobeOwsState.StartUserSession;
            // force post OOBE reason code to be printerSetup
            if (OobeArgs != null && OobeArgs.onBoardingType == OwsSetupOnboardingType.unknown)
            {
                // An unknown onboarding type becomes printerSetup before the session starts, so
                // the session always carries a known reason.
                OobeArgs.onBoardingType = OwsSetupOnboardingType.printerSetup;
            }
            // The app instance UUID must be on OobeArgs before the session starts;
            // CreateUserSession logs an error if appInstanceID is still empty.
            OobeArgs.AlpacaId = DataCollector.AppInstanceUuid;
            await StartUserOnboardingSession(OobeArgs, isPostOobe);
            // After the session flow returns, the login value prop is hidden and the user-session
            // flag set in CreateUserSession is cleared.
            ShowLoginValueProp = false;
            IsUserSession = false;
            bool doneStatus = true;
            Logger?.LogExit("user onboarding session is done");
            _logger?.LogInfo(LogLevel.Debug_1,
                    () => $"SendTimingData end local DoUserOnboardingSession current:{DateTime.Now.ToString("O")} {new TimeSpan(DateTime.Now.Ticks - current).TotalSeconds} s");
            return doneStatus;
        }


        private void CopySetUpAppAndHost(OwsSessionData data, OwsUserSessionData userData, bool isPostOobe = false)
        {
            // If either argument is null the method does nothing, not even logging.
            if((data == null) || (userData == null))
            {
                return;
            }

            _logger?.LogEnter();

            data.deviceOnNetwork = this.CurrentDevice.IsNetworkConnected;
            // setupHost and user are assigned directly. The setupApp fields are copied one by one,
            // so data keeps its own setupApp object, which must already exist.
            data.setupHost = userData.setupHost;

            data.setupApp.clientID = userData.setupApp.clientID;
            data.setupApp.viewHeight = userData.setupApp.viewHeight;
            data.setupApp.viewWidth = userData.setupApp.viewWidth;
            data.setupApp.country = userData.setupApp.country;
            data.setupApp.language = userData.setupApp.language;
            data.setupApp.version = userData.setupApp.version;
            data.setupApp.appInstanceID = userData.setupApp.appInstanceID;
            data.user = userData.user;

            // this will be updated later with "Network" or "USB";
            data.setupApp.connectivityToDevice = (this.CurrentDevice.IsNetworkConnected == true) ? OwsConnectivityToDeviceEnum.network.ToString() : OwsConnectivityToDeviceEnum.USB.ToString();

            _logger?.LogExit();
        }

        private async Task FillSetupData(ISetupAppBase appData, OwsSetupHost hostData)
        {
            _logger?.LogEnter();
            // The client id comes from the server conventions; CreateUserSession logs an error if
            // it ends up empty.
            appData.clientID = CommonConventionsPerServer.Singleton.OWS_CID;
            appData.viewHeight = 728; // iPad2 height - 64*2 (esc area)
            appData.viewWidth = 1024; // iPad2 width
            // Without SystemInfo, country, language and IsPhone keep their earlier values.
            if (_hpSystemUtilities.SystemInfo != null)
            {
                IsPhone = false;
                appData.country = _hpSystemUtilities.SystemInfo.GetCurrentRegion();
                appData.language = _hpSystemUtilities.SystemInfo.GetCurrentLanguage();
            }

            
            // The app version is the main bundle's CFBundleShortVersionString entry, converted to
            // text.
            string version = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
            appData.version = version;

            // Android is the default, so both an unlisted platform and an exception during the
            // checks report Android.
            OwsSetupHostOsTypeEnum osEnum = OwsSetupHostOsTypeEnum.Android;
            try
            {
                // The Android platform is reported as Android here. Android is also used for
                // platforms not listed.
                if (_platform == HP_Platform.PM_ANDROID)
                {
                    osEnum = OwsSetupHostOsTypeEnum.Android;
                }
                else if (_platform == HP_Platform.PM_WINDOWS)
                {
                    osEnum = OwsSetupHostOsTypeEnum.Windows;
                }
                else if (_platform == HP_Platform.PM_OSX)
                {
                    osEnum = OwsSetupHostOsTypeEnum.OSX;
                }
                else if (_platform == HP_Platform.PM_IOS)
                {
                    osEnum = OwsSetupHostOsTypeEnum.iOS;
                }
                else
                {
                    osEnum = OwsSetupHostOsTypeEnum.Android;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogException(() => $"osEnum failed to convert {_platform}", ex);
            }

            hostData.osType = osEnum.ToString();
            // The OS version is read asynchronously and also appears in the exit log.
            var osVersion = await SystemInfoStatic.GetOsVersion();
            hostData.osVersion = osVersion;

            _logger?.LogExit("OS Version detected = " + osVersion);
        }

        private async Task CreateUserSession()
        {
            _logger.LogEnter("StartOwsSession CreateUserSession");

            // Cancellation only sets the state here. The method continues, but the retry loop
            // below does not run because it also checks IsFlowCancelled.
            if (IsFlowCancelled)
            {
                CurrentState = OobeOwsState.Cancelled;
            }

            _owsLib.IsPhone = IsPhone; // set this here will give user 10 more seconds to login after page loaded

            int retries = 3;
            bool succeeded = false;

            // nonData is detached during serialization so it is left out of the JSON, then
            // reattached after the checks below.
            var nonData = _userSessionData.nonData;
            _userSessionData.nonData = null;
            var json = _owsLib.GetJsonString<OwsUserSessionData>(_userSessionData);
            // Empty ids are only logged; session creation still goes ahead.
            if(string.IsNullOrEmpty(_userSessionData.setupApp.appInstanceID))
            {
                Logger?.LogError("AlpacaId is still empty");
            }
            if(string.IsNullOrEmpty(_userSessionData.setupApp.clientID))
            {
                Logger?.LogError("OWS ClientID is empty");
            }

            IsUserSession = true;
            _userSessionData.nonData = nonData;
            _logger?.LogInfo(() => $"CreateUserSession  nonData = statusCode = {_userSessionData.nonData}");

            // Empty JSON clears the session id and returns without trying, and IsUserSession stays
            // true.
            if (string.IsNullOrEmpty(json))
            {
                _logger?.LogInfo(() => $"CreateUserSession  json is null or empty");
                _userSessionId = null;
                return;
            }

  
            // The pre-decrement allows exactly three attempts: retries goes 3 to 2, 1, then 0, and
            // at -1 the loop stops. A success or a cancellation ends it sooner.
            while (!succeeded && --retries >= 0 && !IsFlowCancelled)
            {
                
                try
                {
                    CurrentState = OobeOwsState.StartSession;
                    _userSessionId = await _owsLib.CreateUserSession(json);
                    _logger?.LogInfo(() => $"StartOwsSession  CreateUserSession completed. _userSessionId is {_userSessionId}");

                    // A null or whitespace id counts as a failed attempt and is retried.
                    if (!String.IsNullOrWhiteSpace(_userSessionId))
                    {
                        succeeded = true;

                        // The backup id is the text after the last hyphen, so "ab-12-cd" gives
                        // "cd". With no hyphen, LastIndexOf returns -1, so the whole id is kept.
                        _userSessionBackId = _userSessionId.Substring(_userSessionId.LastIndexOf("-") + 1);

                        _logger?.LogInfo(() => $"StartOwsSession  _userSessionIdBackup is {_userSessionBackId}");

                        // The first-print document starts downloading only outside post-OOBE.
                        if (!IsPostOobe)
                        {
                            FirstPrintUrl = _owsLib.FirstPrintUrl;
                            _owsLib.StartDownloadOfFirstPrintDoc(FirstPrintUrl);
                        }

                        UserSessionUrl = _owsLib.UserSessionUrl;
                        UserUrlForPatch = _owsLib.UserUrlForPatch;
                        _userSessionUrl = UserSessionUrl;

                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("UserSessionId", _userSessionId));
                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "UserOnboarding-v01", "/", "UserSessionCreated", null, null, "userSessionId=" + _userSessionId);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException("exception in CreateUserSession", ex);
                }
                if (!succeeded)
                {
                    // Each failed attempt waits 100 ms, including the last one before the loop
                    // ends.
                    await Task.Delay(100);
                }
            }

            // No failure is returned. _userSessionId keeps what the last attempt assigned, or its
            // earlier value if every attempt threw.
            _logger.LogExit("StartOwsSession CreateUserSession");
        }
        #endregion
    }
}
