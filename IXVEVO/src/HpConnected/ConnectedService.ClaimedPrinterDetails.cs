/*
 * Turns printer-service HTTP responses into ConnectedRemotePrinter objects by following each
 * printer's links to its device state, printer info, settings, status and IPP endpoint, and keeps
 * only the printers whose required links resolve. The claimed-printer parser appends its results
 * to the shared AuthorizedClaimedPrinters list. The authorized-printer parser returns a new list
 * and also merges the response's version and links into the shared Gen2StorageLinks.
 * PutGen2ForeignAccessAsync sends the foreign-access PUT, refreshes the token once on a 401, and
 * hands a successful response to the authorized-printer parser, while GetDeviceState and
 * GetDevicePrinterInfo wrap the generic GetDeviceInfoAsync GET and turn incomplete answers into
 * null.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using Newtonsoft.Json;
using System.Net.Http;
using IXVEVO.ExtensionsVm.Conventions;

namespace IXVEVO.HpConnected {
    public partial class ConnectedService : IConnectedService {
        /// <summary>
        /// Parse the claimed printers and store the usable ones
        /// </summary>
        /// <param name="responseMessage">HTTP Return with info</param>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        private async System.Threading.Tasks.Task
            ParseResponseFromGetClaimedPrintersAsync(IHttpResponseMessage responseMessage,
                KeyValuePair<string, string> authorization) {
            // A body holding JSON null gives a null list, which leads to the "no claimed printers"
            // branch; malformed JSON throws from DeserializeObject to the caller, because nothing
            // in this method catches it.
            List<ClaimedPrinter> claims = JsonConvert.DeserializeObject<List<ClaimedPrinter>>(await responseMessage.Content.ReadAsStringAsync());
            
            if (claims != null) {
                // counter only feeds ctr, a one-based position used to tag log lines, so the third
                // claim logs as "3:".
                int counter = 0;
                foreach (ClaimedPrinter claim in claims) {
                    int ctr = counter + 1;
                    counter++;
                    
                    ConnectedRemotePrinter remotePrinter = null;
                    ClaimedPrinterInfo printerInfo = null;
                    string snLink = string.Empty;
                    string prnInfoLink = string.Empty;
                    string prnStatusLink = string.Empty;

                    // A missing name is only logged; the claim still goes through the link checks
                    // below and can still be kept.
                    if (string.IsNullOrEmpty(claim.Name)) {
                        Logger?.LogInfo($"{ctr}:device is not online, no name found (can be disconnected or no longer claimed)");
                    }

                    // Each step below needs the previous step's result: the serial number link,
                    // then the device state, then the info and status links from that state, then
                    // the printer info, then the settings, status and IPP links from the info. The
                    // first missing piece logs an error for this claim and moves on to the next
                    // claim.
                    snLink = GetSerialNumberLink(claim);

                    if (!string.IsNullOrEmpty(snLink)) {
                        // GetDeviceState returns null both when the request fails and when the
                        // state lacks sn_key, so either case logs the same DeviceState error.
                        ClaimedPrinterState deviceState = await GetDeviceState(authorization, snLink);
                        if (deviceState != null) {
                            prnInfoLink = GetPrinterLinkFromDeviceState(deviceState);
                            prnStatusLink = GetPrinterLinkFromDeviceState(deviceState, true);
                            // Both links are required here, though only the info link is fetched
                            // in this method; the status link is just stored on the printer.
                            if (!string.IsNullOrEmpty(prnInfoLink) && !string.IsNullOrEmpty(prnStatusLink)) {
                                // GetDevicePrinterInfo returns null unless the fetched info
                                // carries a non-empty Printer_uuid.
                                printerInfo = await GetDevicePrinterInfo(authorization, prnInfoLink);
                                if (printerInfo != null) {
                                    // The claim and the fetched info are wrapped in an
                                    // AuthorizedPrinter, the same input the authorized-printer
                                    // parser passes to ConnectedRemotePrinter, and the fetched
                                    // device state is attached as well.
                                    remotePrinter = new ConnectedRemotePrinter(new AuthorizedPrinter() { Ownership = claim, Printer_info = printerInfo }) {
                                        claimedPrinterState = deviceState
                                    };
                                    remotePrinter.LinkSerialNumber = snLink;
                                    remotePrinter.LinkPrinterInfoFromState = prnInfoLink;
                                    remotePrinter.LinkPrinterStatusFromState = prnStatusLink;
                                    remotePrinter.LinkPrinterSettings = GetSettingsLinkFromPrintInfo(printerInfo);
                                    if (!string.IsNullOrEmpty(remotePrinter.LinkPrinterSettings)) {
                                        remotePrinter.LinkPrinterStatusFromInfo = GetPrintStatusLinkFromInfo(printerInfo);
                                        if (!string.IsNullOrEmpty(remotePrinter.LinkPrinterStatusFromInfo)) {
                                            remotePrinter.LinkIppEndpoint = GetIppEndPointLink(printerInfo);

                                            if (!string.IsNullOrEmpty(remotePrinter.LinkIppEndpoint)) {
                                                Logger?.LogInfo($"{ctr}: found remotePrinter {claim.Name} {claim.Registration_status}");
                                                // AuthorizedClaimedPrinters is shared state that
                                                // this method appends to and never clears.
                                                AuthorizedClaimedPrinters.Add(remotePrinter);
                                            }
                                            else
                                            {
                                                Logger?.LogError($"{ctr}: error getting LinkIppEndpoint");
                                            }
                                        } else {
                                            Logger?.LogError($"{ctr}: error getting LinkPrinterStatusFromInfo");
                                        }
                                    } else {
                                        Logger?.LogError($"{ctr}: error getting LinkPrinterSettings");
                                    }
                                }
                                else
                                {
                                    Logger?.LogError($"{ctr}:error getting DevicePrinterInfo");                                  
                                }
                            }
                            else
                            {
                                Logger?.LogError($"{ctr}:error getting PrinterLinkFromDeviceState");
                            }
                        }
                        else
                        {
                            Logger?.LogError($"{ctr}:error getting DeviceState");
                        }
                    }
                    else
                    {
                        Logger?.LogError($"{ctr}:error getting snLink");
                    }
                }
            }
            else
            {
                Logger?.LogInfo($"no claimed printers found");
            }
            return;
        } // method

        /// <summary>
        /// Parse the authorized printers and store the storage links
        /// </summary>
        /// <param name="responseMessage">HTTP Return with info</param>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        /// <returns>List of usable remote printers</returns>
        private async System.Threading.Tasks.Task<List<ConnectedRemotePrinter>>
            ParseResponseFromGetAuthorizedPrintersAsync(IHttpResponseMessage responseMessage,
                KeyValuePair<string, string> authorization) {
            // The returned list starts empty and is the only value returned, so callers get an
            // empty list rather than null when the body holds no usable printers.
            List<ConnectedRemotePrinter> remotePrinters = new List<ConnectedRemotePrinter>();
            var results = await responseMessage.Content.ReadAsStringAsync();
            // The raw text is kept in results because it may be parsed a second time below as a
            // single AuthorizedPrinter.
            AuthorizedPrinters prns = JsonConvert.DeserializeObject<AuthorizedPrinters>(results);
            if (prns != null)
            {
                // Gen2StorageLinks is created on first use. Each response overwrites its version,
                // and its link list is appended to rather than replaced, so links from successive
                // responses accumulate.
                if (Gen2StorageLinks == null)
                {
                    Gen2StorageLinks = new StorageLinks();
                }

                Gen2StorageLinks.version = prns.Version;
                if (Gen2StorageLinks.links == null)
                {
                    Gen2StorageLinks.links = new List<CsLink>();
                }

                if (prns.Links != null)
                {
                    foreach (Link link in prns.Links)
                    {
                        Gen2StorageLinks.links.Add(new CsLink() { rel = link.Rel, href = link.Href });
                    }
                }
            }
//workaround for chorus 1.4.0 bug until it is fixed where there was a In response to a GET request on /authorizedprinters  that had a   single authorized printer it returned the JSON representation of an “authorizedprinter” rather than the “authorized printers” representation that should have been expected.
            if (prns != null)
            {
                // The fallback runs when Printers is null or empty. The same text is read as one
                // AuthorizedPrinter and accepted only when its Roles is non-null; the replacement
                // keeps the original Links and sets Version to "1.0". Otherwise prns stays as
                // parsed and the empty list leads to the "no claimed printers" branch.
                if (prns.Printers == null || (prns.Printers != null && prns.Printers.Count == 0))
                {
                    var single = JsonConvert.DeserializeObject<AuthorizedPrinter>(results);
                    if (single != null && single.Roles!= null)
                    {
                        prns = new AuthorizedPrinters()
                        {
                            Version = "1.0",
                            Links = prns.Links,
                            Printers = new List<AuthorizedPrinter>(){single}
                        };
                    }
                }
            }
//end of chorus 1.4.0 bug workaround
            if (prns != null && prns.Printers != null && prns.Printers.Count > 0) {
                int counter = 0;
                // Unlike the claimed-printer path, ownership and printer info already arrive
                // inside each entry, so the only per-printer request made here is the device state
                // lookup.
                foreach (AuthorizedPrinter prn in prns.Printers) {
                    // for each printer call hpc devices API with /node/device/serialnumber/ to get the state info
                    int ctr = counter + 1;
                    counter++;
                    
                    // transfer data
                    ConnectedRemotePrinter remotePrinter = new ConnectedRemotePrinter(prn);
                    // Ownership, info and device status are read straight from the response entry;
                    // claim may be null, which is why the later log lines use claim?.Name.
                    ClaimedPrinter claim = prn.Ownership;
                    ClaimedPrinterInfo info = prn.Printer_info;
                    ClaimedPrinterDeviceStatus devStatus = prn.Device_status;
                    ClaimedPrinterState deviceState = null;
                    string snLink = string.Empty;


                    // The state lookup runs only when both Device_status and Ownership are
                    // present. If Ownership is missing, snLink stays empty and the printer is
                    // stored with an empty serial number link.
                    if (remotePrinter.Device_status != null && remotePrinter.Ownership != null) {
                        snLink = GetSerialNumberLink(claim);
                        if (!string.IsNullOrEmpty(snLink)) {
                            deviceState = await GetDeviceState(authorization, snLink);
                        } else {
                            Logger?.LogError($"{ctr}:error getting snLink");
                        }
                        
                        if (deviceState == null) {
                            Logger?.LogError($"{ctr}:error getting DeviceState");
                        }
                    }
                    else
                    {
                        if (devStatus == null) {
                            Logger?.LogError($"{ctr}:error getting ClaimedPrinterDeviceStatus");
                        }
                        if (claim == null) {
                            Logger?.LogError($"{ctr}:error getting ClaimedPrinter");
                        }
                    }

                    // A missing Ownership or name is only logged and does not drop the printer.
                    if (string.IsNullOrEmpty(prn.Ownership?.Name)) {
                        Logger?.LogInfo($"{ctr}:device is not online, no name found (can be disconnected or no longer claimed)");
                    }
                    // Only printers whose info has a non-empty serial number are considered for
                    // keeping; the rest are logged and skipped.
                    if (!string.IsNullOrEmpty(prn.Printer_info.Serial_number)) {

                        remotePrinter.LinkSerialNumber = snLink;
                        remotePrinter.LinkPrinterSettings = GetSettingsLinkFromPrintInfo(info);
                        // A printer is kept in one of two ways. Either the settings, status and
                        // IPP links all resolve, or the settings link is missing but Solutions is
                        // present and lists neither the potg nor the connectanywhere solution. A
                        // missing status or IPP link after a settings link was found drops the
                        // printer.
                        if (!string.IsNullOrEmpty(remotePrinter.LinkPrinterSettings)) {
                            remotePrinter.LinkPrinterStatusFromInfo = GetPrintStatusLinkFromInfo(info);
                            if (!string.IsNullOrEmpty(remotePrinter.LinkPrinterStatusFromInfo)) {
                                remotePrinter.LinkIppEndpoint = GetIppEndPointLink(info);

                                if (!string.IsNullOrEmpty(remotePrinter.LinkIppEndpoint)) {
                                    Logger?.LogInfo($"{ctr}: found remotePrinter name:{claim?.Name} status:{claim?.Registration_status}");

                                    remotePrinters.Add(remotePrinter);
                                } else {
                                    Logger?.LogError($"{ctr}: error getting LinkIppEndpoint");
                                }
                            } else {
                                Logger?.LogError($"{ctr}: error getting LinkPrinterStatusFromInfo");
                            }
                        } else {
                            Logger?.LogError($"{ctr}: error getting LinkPrinterSettings");

                            // Printers without the potg or connectanywhere solutions are still kept
                            ICollection<string> Solutions = remotePrinter.Printer_info.Solutions;
                            // The count test passes for any non-null collection, and with null
                            // Solutions the whole check is skipped, so the printer is dropped. For
                            // example, Solutions of ["ws-hp.com/potg"] drops the printer, while an
                            // empty list keeps it.
                            if (Solutions?.Count >= 0) {
                                if (Solutions != null && !Solutions.Contains("ws-hp.com/potg") && !Solutions.Contains("ws-hp.com/connectanywhere")) {
                                    Logger?.LogInfo($"{ctr}: found remotePrinter without potg or connectanywhere {claim?.Name} {claim?.Registration_status}");
                                    remotePrinters.Add(remotePrinter);
                                }
                            }
                        }
                        
                        // This line logs for every printer that has a serial number, whether it
                        // was kept or not.
                        Logger?.LogInfo($"{ctr}:  remotePrinter security:{remotePrinter.supportsSmartSecurity} asses:{remotePrinter.deviceSecurityAssessmentResult}");
                    } else {
                        Logger?.LogError($"{ctr}:error getting snLink");
                    }
                }
            }
            else
            {
                Logger?.LogInfo($"no claimed printers found");
            }

            return remotePrinters;
        }

        /// <summary>
        /// Gen2 request foreign access to a printer and
        /// return the authorized printers.
        /// </summary>
        /// <param name="logonService">logon service used to refresh the authentication token</param>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        /// <param name="serialNumber">printers Serial Number</param>
        /// <param name="productNumber">printers Product Number</param>
        /// <param name="postcard">printers claim postcard</param>
        /// <param name="cancellationToken">HTTP cancel token</param>
        /// <returns>List of Authorized Claimed Printers</returns>
        private async System.Threading.Tasks.Task<List<ConnectedRemotePrinter>> PutGen2ForeignAccessAsync(
            ILogonService logonService,
            KeyValuePair<string, string> authorization,
            string serialNumber,
            string productNumber,
            string postcard,
            System.Threading.CancellationToken cancellationToken) {
            // Without a logon service the method returns null at once, before logging entry or
            // sending anything.
            if (logonService == null) {
                return null;
            }

            Logger?.LogEnter("PutGen2ForeignAccessAsync");

            // remotePrinters stays null unless a response is parsed, so null means blank input, a
            // null response, a 401 on the retried call, or a failure with no response seen. An
            // empty list means the call succeeded without usable printers.
            List<ConnectedRemotePrinter> remotePrinters = null;
            // updated CS2.0 api (addtenant deprecated)
            if (!string.IsNullOrWhiteSpace(serialNumber) && !string.IsNullOrWhiteSpace(productNumber)) {
                string apiVersion = "api/2";
                var responseMessage = default(IHttpResponseMessage);
                bool retry = false;
                // The JSON body is built by string concatenation from the three inputs; postcard
                // is not checked, and a null postcard becomes an empty string value.
                string requestContent =
                    "{ \"serial_number\":\"" + serialNumber + "\", \"product_number\":\"" + productNumber +
                    "\", \"claim_postcard\":\"" + postcard + "\"}";
                bool done = false;
                List<TokenLifetimeRequirement> getNew = new List<TokenLifetimeRequirement>();
                // getNew carries one requirement of type Max with value 0 and is passed to
                // FetchToken when a 401 triggers a token request.
                getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.Max, 0));
                do {
                    // The URI and HTTP provider are rebuilt on every pass so that a retry after a
                    // token refresh sends the updated authorization.
                    Uri authorizedPrintersUri =
                        new Uri(CommonConventionsPerServer.Singleton.HPC3_API_BASE_URI + apiVersion + "/helper/print-anywhere/foreign-access");
                    InitializeHttpProvider(authorizedPrintersUri, authorization);
                    using (IHttpContent content = _httpProvider.CreateContent(requestContent)) {
                    content.ContentTypeHeader = "application/json";
                    
                    try {
                        using (IHttpResponseMessage response = await _httpProvider.PutAsync(authorizedPrintersUri, content, cancellationToken)) {
                            if (response != null) {
                                responseMessage = response;
                                Logger?.LogInfo($"response is not null");

                                if (responseMessage.Content != null) {
                                    await responseMessage.Content.ReadAsStringAsync();
                                }

                                // On a first 401 the logon service is asked for a new token; if
                                // that succeeds, retry is set and the loop repeats with the new
                                // access code. A 401 on the retried call ends the loop without
                                // parsing, so the result stays null. If the token fetch fails,
                                // retry stays false and the 401 response falls through to
                                // EnsureSuccessStatusCode below. Any other status clears retry.
                                if (!retry && responseMessage.StatusCode == 401) {
                                    // try to get a new token
                                    if (await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId)) {
                                        // Requests must now use the new access code if we loginservice retried
                                        var k = authorization.Key;
                                        // Only the value is replaced; the key of the pair stays
                                        // the same.
                                        authorization = new KeyValuePair<string, string>(k, logonService.AccessCode);
                                        retry = true;
                                    }
                                }
                                else if (responseMessage.StatusCode == 401) {
                                    done = true;
                                } else {
                                    retry = false;
                                    // no retry other than account sync/busy
                                }

                                // This block runs for every response except a successfully
                                // refreshed first 401 and a 401 on the retried call, since both
                                // leave retry true.
                                if (!retry) {
                                    responseMessage.EnsureSuccessStatusCode();
                                    Logger?.LogInfo($"responseMessage success ");

                                    // The current, possibly refreshed authorization is passed on,
                                    // and the parser uses it for the per-printer device state
                                    // requests.
                                    remotePrinters = await ParseResponseFromGetAuthorizedPrintersAsync(responseMessage, authorization);
                                    done = true;
                                }
                            }
                            else {
                                Logger?.LogError($"response is null");
                                done = true;
                            }
                        }
                    } catch (Exception e) {
                        // Exceptions from the request, from EnsureSuccessStatusCode or from
                        // parsing land here. When any response has been seen, including one from
                        // an earlier pass, the failure is rethrown as a LoginException carrying
                        // the status code, the response text and its headers; otherwise the loop
                        // ends and null is returned.
                        if (responseMessage != null) {
                            Logger?.LogInfo(
                                $"--- PutGen2ForeignAccessAsync responseMessage.StatusCode: {responseMessage.StatusCode}");
                            // #3730 - eMail auth does not use token store; when it is attempted, the status code comes in a LoginException
                            throw new LoginException(e.Message, responseMessage.StatusCode, responseMessage.ToString(),
                                (Dictionary<string, string>)responseMessage.Headers, e);
                        }

                        done = true;
                    }
                    }
                } while (!done);
            }
            else {
                // A blank serial or product number skips the request entirely, and the method
                // returns null.
                Logger?.LogError("serialnumber" + serialNumber + " or productNumber:" + productNumber + " is null");
            }

            Logger?.LogExit($"PutGen2ForeignAccessAsync {remotePrinters?.Count}");
            return remotePrinters;
        }


        /// <summary>
        /// Get Swagger object from a device link
        /// </summary>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        /// <param name="encodedLink">The link to request</param>
        /// <param name="cancellationToken">HTTP cancel token</param>
        private async System.Threading.Tasks.Task<T> GetDeviceInfoAsync<T>(KeyValuePair<string, string> authorization, string encodedLink, System.Threading.CancellationToken cancellationToken) {
            // Sends a GET to the given link and deserializes the body as T. It returns default(T)
            // for a null response, an empty body or any exception, which is logged and not
            // rethrown. The Uri is built before the try, so a link that is not a valid absolute
            // URI throws to the caller.
            Logger?.LogEnter("GetDeviceInfoAsync");

            string jsonResult = null;
            T DeviceInfo = default(T);
            Uri authorizedPrintersUri = new Uri(encodedLink);
            InitializeHttpProvider(authorizedPrintersUri, authorization);

            try {
                using (IHttpResponseMessage responseMessage = await _httpProvider.GetAsync(authorizedPrintersUri, cancellationToken)) {
                    if (responseMessage != null) {
                        // If this throws, the catch logs the exception and default(T) is returned,
                        // so the body is only read after this check passes.
                        responseMessage.EnsureSuccessStatusCode();
                        Logger?.LogInfo($" success ");

                        jsonResult = await responseMessage.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(jsonResult)) {
                            DeviceInfo = JsonConvert.DeserializeObject<T>(jsonResult);
                        }
                    }
                }
            } catch (Exception e) {
                Logger?.LogException("GetDeviceInfoAsync", e);
            }

            Logger?.LogExit("GetDeviceInfoAsync");
            return DeviceInfo;
        }

        /// <summary>
        /// Get Swagger object from Get device state call
        /// </summary>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        /// <param name="serialNumberLink">The serial number link the get state info from</param>
        private async System.Threading.Tasks.Task<ClaimedPrinterState> GetDeviceState(
            KeyValuePair<string, string> authorization, 
            string serialNumberLink) {
            // Returns the state only when the authorization has a key, the link is non-empty and
            // the fetched state has a non-empty sn_key. Every other outcome returns null,
            // including a deserialized object without sn_key.
            Logger?.LogEnter("");

            bool succeeded = false;
            ClaimedPrinterState state = null;
            
            // Only the pair's Key is checked here; an empty token value still passes this test.
            if (!string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(serialNumberLink)) {

                // CancellationToken.None is passed, so this lookup cannot be cancelled by the
                // caller.
                state = await GetDeviceInfoAsync<ClaimedPrinterState>(authorization, serialNumberLink, System.Threading.CancellationToken.None);
                if (state != null && !string.IsNullOrEmpty(state.sn_key)) {
                    {
                        succeeded = true;
                        Logger?.LogInfo($"Got GetDeviceState " + state.claim_code);
                    }
                }
            }

            // Be consistent for all platforms.
            if (!succeeded) {
                // Clearing state here turns a partly filled response into null, so callers need
                // only a null check.
                state = null;
            }

            Logger?.LogExit($"state:{state}");

            return state;
        }

        /// <summary>
        /// Get Swagger object from request device printerinfo call
        /// </summary>
        /// <param name="authorization">Bearer token used for Authentication in HTTP Header</param>
        /// <param name="printerInfoLink">The link to the printer info</param>
        private async System.Threading.Tasks.Task<ClaimedPrinterInfo> GetDevicePrinterInfo(
            KeyValuePair<string, string> authorization, 
            string printerInfoLink) {
            // Works like GetDeviceState but for printer info: a result counts only when it has a
            // non-empty Printer_uuid, and otherwise null is returned. The claimed-printer parser
            // then logs an error and skips that claim.
            Logger?.LogEnter("");

            bool succeeded = false;
            ClaimedPrinterInfo info = null;
            if (!string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(printerInfoLink)) {

                info = await GetDeviceInfoAsync<ClaimedPrinterInfo>(authorization, printerInfoLink, System.Threading.CancellationToken.None);
                if (info != null && !string.IsNullOrEmpty(info.Printer_uuid)) {
                    {
                        succeeded = true;
                        Logger?.LogInfo($"Got DeviceInfo " + info.Printer_uuid);
                    }
                }
            }

            // Be consistent for all platforms.
            if (!succeeded) {
                info = null;
            }

            Logger?.LogExit($"info:{info}");

            return info;
        }
    }
}
