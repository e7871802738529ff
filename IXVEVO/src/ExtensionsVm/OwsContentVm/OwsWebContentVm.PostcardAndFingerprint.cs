/*
 * Fetches two device payloads during setup: a claim postcard, and an identification fingerprint
 * for CDM cloud-service printers only. Each request is tried up to three times, and the result is
 * stored in base64 form on the device objects. Both methods wrap their work in the same steps: a
 * start and end timestamp in OobeArgs.OobeSetupHelper.SaveTimeStamps, a matching DataCollector UI
 * event, and optional ScreenDetails text set on the UI thread. Requests are built from
 * CurrentDevice, while results are written to the device argument, and GetPostcard also writes
 * CurrentDevice.Postcard. Failed requests are recorded as OwsEvent entries in
 * EventsInSessionCreation.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using IXVEVO.Ows;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Returns true when the device call reported success. A successful call with a blank
        /// postcard still returns true but stores nothing. The postcard ends up in
        /// CurrentDevice.Postcard and, depending on the printer type, in either cdmClaimPostcard or
        /// claimPostcard of the device argument.
        /// </summary>
        public async Task<bool> GetPostcard(OwsDevice device)
        {
            _logger.LogEnter(() => $"IsUserSession:{IsUserSession}");
            var setPostcard = string.Empty;
            var success = false;

            // The retry count works like this: attempt starts at 3, and the pre-decrement in the
            // loop gives 2, 1, 0, so there are at most three calls. After the third failure it
            // yields -1 and the loop ends.
            const int attempts = 3;
            var attempt   = attempts;
            // Filled by the response callback on each attempt, so after the loop it holds the last
            // response received. It stays null if no attempt ever invoked the callback, and the
            // failure events below handle that case.
            StringResponseResult resp = null;

            // The "O" format writes the local time as an ISO 8601 round-trip string, so the start
            // and end entries can be compared to time the request.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>(
                                                            "Start_GetCloudServicePostcard",
                                                            $"{DateTime.Now.ToString("O")}"));
            DataCollector
                .Instance
                .AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                             DataCollector.Instance.CurrentScreen,
                                             "HardwareSetup-v01",
                                             "/",
                                             "StartGetCloudServicePostcard",
                                             null,
                                             null,
                                             null,
                                             true);


            // The await makes sure the UI text is updated before the device request starts.
            if( ShowScreenDetails )
            {
                await AsyncUiContext.Default.ExecuteOnUiThread( () => ScreenDetails =
                                                                    "Gotham:OobeWebContent:Start_GetCloudServicePostcard" );
            }

            // CDM cloud-service printers use the CDM Gen2 postcard call and are tagged UsbHidHmd
            // on failure. All others use the legacy claim call and are tagged UsbHidLegacy.
            if( IsCdmCloudServicePrinter )
            {
                // The loop exits as soon as one attempt returns true. setPostcard and resp are
                // overwritten on every attempt.
                while( !success && --attempt >= 0 )
                {
                    success = await _deviceManager
                                 .DeviceOperationService
                                 .GetCdmGen2CloudServicePostcard(CurrentDevice,
                                                                 postcard => setPostcard = postcard,
                                                                 response => resp        = response);
                }

                if( !success )
                {
                    // When no response was captured, the event gets an empty path, response code
                    // -1 and null headers, payload and details. In this branch Details carries the
                    // response content-type header.
                    OwsEvent owsEvent = new OwsEvent
                                        {
                                            Method = "GET",
                                            Path = resp == null
                                                       ? string.Empty
                                                       : resp.Request,
                                            Protocol = OwsEventProtocol.UsbHidHmd,
                                            ResponseCode = resp == null
                                                               ? -1
                                                               : resp.StatusCode,
                                            ResponseHeaders = resp == null
                                                                  ? null
                                                                  : resp.Headers,
                                            Description = "GetClaimPostcardFailed",
                                            ResponsePayload = resp == null
                                                                  ? null
                                                                  : resp.Content,
                                            Details = resp == null
                                                          ? null
                                                          : resp.ContentTypeHeader
                                        };

                    EventsInSessionCreation.Add(owsEvent);
                }
            }
            else
            {
                while( !success && --attempt >= 0 )
                {
                    success = await _deviceManager
                                 .DeviceOperationService
                                 .GetGen2CloudServiceClaimPostcard(CurrentDevice,
                                                                   postcard =>
                                                                       setPostcard = postcard,
                                                                   response =>
                                                                       resp        = response);
                }

                // On the legacy path, a failure is recorded only when _platformIdentifier is
                // exactly "gen2". For any other identifier the method returns false without adding
                // an event.
                if( !success
                 && !string.IsNullOrWhiteSpace(_platformIdentifier)
                 && _platformIdentifier == "gen2" )
                {
                    // Same mapping as the CDM failure event, except that Details is always null
                    // here.
                    OwsEvent owsEvent = new OwsEvent
                                        {
                                            Method = "GET",
                                            Path = resp == null
                                                       ? string.Empty
                                                       : resp.Request,
                                            Protocol = OwsEventProtocol.UsbHidLegacy,
                                            ResponseCode = resp == null
                                                               ? -1
                                                               : resp.StatusCode,
                                            ResponseHeaders = resp == null
                                                                  ? null
                                                                  : resp.Headers,
                                            Description = "GetClaimPostcardFailed",
                                            ResponsePayload = resp == null
                                                                  ? null
                                                                  : resp.Content,
                                            Details = null
                                        };

                    EventsInSessionCreation.Add(owsEvent);
                }
            }

            // Both conditions are needed: a true result with an empty or whitespace postcard
            // leaves the device fields untouched.
            if( success
             && !string.IsNullOrWhiteSpace(setPostcard) )
            {
                string postCard = null;
                var    isBase64 = false;

                // A JOSE content type marks the payload as already encoded, so the base64 test is
                // skipped. A null resp simply falls through to that test.
                if( resp != null
                 && resp.ContentTypeHeader.Contains("application/jose") )
                {
                    isBase64 = true;
                }

                // Only text that is neither from a JOSE response nor recognised by IsBase64String
                // is converted. A string already in base64 form is kept as is, so it is never
                // encoded twice.
                if( !isBase64
                 && !Conventions.Converters.IsBase64String(setPostcard) )
                {
                    _logger.LogInfo(LogLevel.Debug, "converting to base64");

                    postCard = Conventions.Converters.ToBase64String(setPostcard);
                }
                else
                {
                    _logger.LogInfo(LogLevel.Debug, "already base64");

                    postCard = setPostcard;
                }

                // Both stores receive the same normalized string.
                CurrentDevice.Postcard = postCard;

                if( IsCdmCloudServicePrinter )
                {
                    device.cdmClaimPostcard = postCard;
                }
                else
                {
                    device.claimPostcard = postCard;
                }
            }

            // The end markers are written whether the postcard call succeeded or not.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>(
                                                            "End_GetCloudServicePostcard",
                                                            $"{DateTime.Now.ToString("O")}"));
            DataCollector
                .Instance
                .AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                             DataCollector.Instance.CurrentScreen,
                                             "HardwareSetup-v01",
                                             "/",
                                             "EndGetCloudServicePostcard",
                                             null,
                                             null,
                                             null,
                                             true);

            if( ShowScreenDetails )
            {
                await AsyncUiContext.Default.ExecuteOnUiThread( () => ScreenDetails =
                                                                    "Gotham:OobeWebContent:End_GetCloudServicePostcard" );
            }

            _logger.LogExit(() => $"ret {success}");
            return success;
        }

        /// <summary>
        /// Requests a fingerprint only for CDM cloud-service printers, storing it in
        /// device.cdmPrinterFingerprintString. For any other printer type no request is made, and
        /// the method only writes its markers and returns false.
        /// </summary>
        public async Task<bool> GetFingerPrint(OwsDevice device)
        {
            _logger.LogEnter();

            // Both are filled by the request callbacks and stay null when no callback runs.
            string                 setFingerprint = null;
            StringResponseResult resp           = null;

            var success = false;

            if( ShowScreenDetails )
            {
                await AsyncUiContext.Default.ExecuteOnUiThread( () => ScreenDetails =
                                                                    "Gotham:OobeWebContent:Start_GetFingerprint" );
            }

            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>(
                                                            "Start_GetFingerprint",
                                                            $"{DateTime.Now.ToString("O")}"));
            DataCollector
                .Instance
                .AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                             DataCollector.Instance.CurrentScreen,
                                             "HardwareSetup-v01",
                                             "/",
                                             "StartGetFingerprint",
                                             null,
                                             null,
                                             null,
                                             true);

            if( IsCdmCloudServicePrinter )
            {
                // Uses the same countdown as GetPostcard: the values 2, 1, 0 allow at most three
                // attempts.
                const int attempts = 3;
                var       attempt  = attempts;

                while( !success && --attempt >= 0 )
                {
                    // Each attempt overrides the timeout to 30 seconds, so three failing attempts
                    // can take about 90 seconds in total.
                    success = await _deviceManager
                                 .DeviceOperationService
                                 .GetIdentificationPostcard(CurrentDevice,
                                                           fingerprint =>
                                                               setFingerprint = fingerprint,
                                                           response =>
                                                               resp           = response,
                                                           new DeviceOperationOptions
                                                           {
                                                               TimeoutOverride = new TimeSpan(0,0,30),
                                                               Valve           = false
                                                           });
                }

                // Acceptance here is stricter than in GetPostcard: a true result also needs a
                // captured response with status 200 and a non-blank fingerprint.
                if( success
                 && resp          != null
                 && resp.StatusCode == (int)HttpStatusCode.OK
                 && !string.IsNullOrWhiteSpace(setFingerprint) )
                {
                    var isBase64 = false;
                    // The JOSE check matches the one used for postcards, so a JOSE payload is
                    // stored unchanged.
                    if( resp    != null
                     && resp.ContentTypeHeader.Contains("application/jose") )
                    {
                        isBase64 = true;
                    }

                    // For example, plain text that fails IsBase64String is stored as its base64
                    // encoding, while text that already passes is stored unchanged.
                    if( !isBase64
                     && !Conventions.Converters.IsBase64String(setFingerprint) )
                    {
                        device.cdmPrinterFingerprintString =
                            Conventions.Converters.ToBase64String(setFingerprint);
                    }
                    else
                    {
                        device.cdmPrinterFingerprintString = setFingerprint;
                    }
                }
                else
                {
                    // Turns a call that reported true, but returned a non-200 status or an empty
                    // fingerprint, into a failure. That way the event below is recorded and the
                    // method returns false.
                    success = false;
                }

                if( !success )
                {
                    // The status code recorded here may be a non-200 value from a call that
                    // otherwise reported success, which helps tell a rejected response apart from
                    // a missing one (-1).
                    OwsEvent owsEvent = new OwsEvent
                                        {
                                            Method = "GET",
                                            Path = resp == null
                                                       ? string.Empty
                                                       : resp.Request,
                                            Protocol = OwsEventProtocol.UsbHidHmd,
                                            ResponseCode = resp == null
                                                               ? -1
                                                               : resp.StatusCode,
                                            ResponseHeaders = resp == null
                                                                  ? null
                                                                  : resp.Headers,
                                            Description = "GetFingerPrintFailed",
                                            ResponsePayload = resp == null
                                                                  ? null
                                                                  : resp.Content,
                                            Details = null
                                        };

                    EventsInSessionCreation.Add(owsEvent);
                }
            }

            // Written on every path, including non-CDM printers where no request was made, so
            // start and end entries always come in pairs.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>(
                                                            "End_GetFingerprint",
                                                            $"{DateTime.Now.ToString("O")}"));
            DataCollector
                .Instance
                .AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                             DataCollector.Instance.CurrentScreen,
                                             "HardwareSetup-v01",
                                             "/",
                                             "EndGetFingerprint",
                                             null,
                                             null,
                                             null,
                                             true);

            if( ShowScreenDetails )
            {
                await AsyncUiContext.Default.ExecuteOnUiThread( () => ScreenDetails =
                                                                    "Gotham:OobeWebContent:End_GetFingerprint" );
            }

            // The returned value reflects the acceptance checks above, not only the raw result of
            // the device call.
            _logger.LogExit(() => $"ret {success}");
            return success;
        }
    }
}
