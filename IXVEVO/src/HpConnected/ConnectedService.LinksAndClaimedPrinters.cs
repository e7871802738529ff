/*
 * Reads link lists on claimed-printer, device-state, status and storage models to pick out one
 * href by relation name, wraps remote render-job creation and status polling, and fetches a user's
 * claimed or authorized printers from three services. Each link helper walks its list in order and
 * returns the href of the first entry whose relation equals a fixed string. On null input, a
 * missing list or no match it returns an empty string. The three fetch methods share one pattern:
 * they set up the shared _httpProvider through InitializeHttpProvider before every GET. On a 400,
 * 401 or 403 they refresh the token once through the logon service and repeat the request with the
 * new access code. Two of them reset the AuthorizedClaimedPrinters property before fetching and
 * return it afterwards, so concurrent calls would share that list.
 */
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.HpConnected
{
    public partial class ConnectedService : IConnectedService
    {
        /// <summary>
        /// Calls CreateJobAsync only when the job, the storage URI and the authorization key are
        /// all present; otherwise the incoming remoteJob comes back unchanged. The succeeded flag
        /// only feeds the exit log, so the caller must check the returned job's Status itself.
        /// remotePrinter is passed through without a null check.
        /// </summary>
        private async Task<IConnectedRemoteJob> CreateRenderJob(KeyValuePair<string, string> authorization, IConnectedRemoteJob remoteJob,
            ConnectedRemotePrinter remotePrinter, Uri storageUri, bool isPreview)
        {
            Logger?.LogEnter();
            bool succeeded = false;
            if (remoteJob != null && storageUri != null && !String.IsNullOrEmpty(authorization.Key))
            {
                remoteJob = await CreateJobAsync(authorization, remoteJob, remotePrinter, 
                                            storageUri, isPreview, CancellationToken.None);
                // A non-empty Status is the sole sign that the service accepted the job.
                if(!String.IsNullOrEmpty(remoteJob.Status))
                {
                    succeeded = true;
                    Logger?.LogInfo(LogLevel.Info, ()=>"Job Created Status:" + remoteJob.Status + " ");
                }
            }

            Logger?.LogExit(()=>$"returns {succeeded}");
            return remoteJob;
        }

        /// <summary>
        /// Polls the job's status and returns the updated job object. The job's own LocalFilePath
        /// is passed along, so remoteJob must be non-null whenever the authorization key is
        /// non-empty. Success in the log needs both a Status and a JobRetrievalLink, but the job is
        /// returned either way.
        /// </summary>
        private async Task<IConnectedRemoteJob> GetRenderJobStatus(KeyValuePair<string, string> authorization,
            IConnectedRemoteJob remoteJob, Uri jobStatusUri)
        {
            Logger?.LogEnter();
            bool succeeded = false;
            if (!String.IsNullOrEmpty(authorization.Key))
            {
                remoteJob = await GetRenderJobStatusAsync(authorization, remoteJob, remoteJob.LocalFilePath, 
                                                          jobStatusUri, CancellationToken.None);
                if (!String.IsNullOrEmpty(remoteJob.Status) && 
                    !String.IsNullOrEmpty(remoteJob.JobRetrievalLink))
                {
                    succeeded = true;
                    Logger?.LogInfo(LogLevel.Info, ()=>"Get Job Status found " + Status);
                }
            }

            Logger?.LogExit(()=>$"returns {succeeded}");
            return remoteJob;
        }

        /// <summary>
        /// Returns the href of the first link whose Rel is exactly "device", compared
        /// case-sensitively. For links [self, device→A, device→B] the result is A. Logger is used
        /// without a null check here and in the other link helpers below, so it must be set before
        /// they run.
        /// </summary>
        internal String GetSerialNumberLink(ClaimedPrinter printer)
        {
            Logger.LogEnter();
            string serialLink = String.Empty;
            if (printer != null)
            {
                var links = printer.Links;
                if (links != null && links.Count > 0)
                {
                    foreach (var l in links)
                    {
                        // The break keeps the first match, so later links with the same relation
                        // are ignored.
                        if (l.Rel == "device")
                        {
                            serialLink = l.Href;
                            break;
                        }
                    }
                }
            }

            Logger.LogExit(()=>$"serialLink:{serialLink}");
            return serialLink;
        }

        /// <summary>
        /// The getStatus flag picks which relation to search for: true looks for "device_status",
        /// false for "printer_info". Links of the other relation are skipped. For links
        /// [printer_info→A, device_status→B], getStatus true returns B and false returns A. This
        /// model uses lowercase links, rel and href members, unlike the ClaimedPrinter models.
        /// </summary>
        internal String GetPrinterLinkFromDeviceState(ClaimedPrinterState printerState, bool getStatus = false)
        {
            Logger.LogEnter(()=>$"getStatus:{getStatus}");
            string returnLink = string.Empty;
            if (printerState != null)
            {
                var links = printerState.links;
                if (links != null && links.Count > 0)
                {
                    foreach(var l in links)
                    {
                        if(getStatus && l.rel == "device_status")
                        {
                            returnLink = l.href;
                            break;
                        }
                        else if(!getStatus && l.rel == "printer_info")
                        {
                            returnLink = l.href;
                            break;
                        }
                    }
                }
            }
            Logger.LogExit($"returnLink:{returnLink}");
            return returnLink;
        }

        /// <summary>
        /// Returns the first "print_info" link. It returns an empty string when Printer_id is null,
        /// even if links exist, so an info object without an id yields nothing.
        /// </summary>
        internal String GetSettingsLinkFromPrintInfo(ClaimedPrinterInfo info)
        {
            Logger.LogEnter();
            string detailsLink = String.Empty;
            if(info != null && info.Printer_id != null)
            {
                var links = info.Links;
                if (links != null && links.Count > 0)
                {
                    foreach (var l in links)
                    {
                        if (l.Rel == "print_info")
                        {
                            detailsLink = l.Href;
                            break;
                        }
                    }
                }
            }
            
            Logger.LogExit(()=>$"detailsLink:{detailsLink}");
            return detailsLink;
        }

        /// <summary>
        /// Same guard as above, including the Printer_id check, but searches for the
        /// "device_status" relation.
        /// </summary>
        internal String GetPrintStatusLinkFromInfo(ClaimedPrinterInfo info)
        {
            Logger.LogEnter();
            string statusLink = String.Empty;
            if (info != null && info.Printer_id != null)
            {
                var links = info.Links;
                if (links != null && links.Count > 0)
                {
                    foreach (var l in links)
                    {
                        if (l.Rel == "device_status")
                        {
                            statusLink = l.Href;
                            break;
                        }
                    }
                }
            }
            
            Logger.LogExit(()=>$"statusLink:{statusLink}");
            return statusLink;
        }


        /// <summary>
        /// The status must have a non-empty Connection_state before its links are read. The
        /// relation searched for is "detailed status", with a space, unlike the underscore names
        /// used elsewhere.
        /// </summary>
        internal String GetStatusDetailsLinkFromStatus(ClaimedPrinterDeviceStatus status)
        {
            Logger.LogEnter();
            string detailsLink = String.Empty;
            if (status != null && !String.IsNullOrEmpty(status.Connection_state))
            {
                var links = status.Links;
                if (links != null && links.Count > 0)
                {
                    foreach(var l in links)
                    {
                        if(l.Rel == "detailed status")
                        {
                            detailsLink = l.Href;
                            break;
                        }
                    }
                }
            }
            
            Logger.LogExit(()=>$"detailsLink:{detailsLink}");
            return detailsLink;
        }

        /// <summary>
        /// Returns the first "ipp_endpoint" link, under the same Printer_id guard as the other
        /// ClaimedPrinterInfo helpers.
        /// </summary>
        internal String GetIppEndPointLink(ClaimedPrinterInfo info)
        {
            Logger.LogEnter();
            string ippLink = String.Empty;
            if (info != null && info.Printer_id != null)
            {
                var links = info.Links;
                if (links != null && links.Count > 0)
                {
                    foreach (var l in links)
                    {
                        if (l.Rel == "ipp_endpoint")
                        {
                            ippLink = l.Href;
                            break;
                        }
                    }
                }
            }
            
            Logger.LogExit(()=>$"ippLink:{ippLink}");
            return ippLink;
        }

        /// <summary>
        /// Returns the stored StorageUrl property as is; nothing here sets it.
        /// </summary>
        internal string GetStorageUrl()
        {
            return StorageUrl;
        }

        /// <summary>
        /// Finds the "storage" relation in a StorageLinks model. An empty list needs no Count
        /// check, because the loop simply runs zero times and leaves the empty string.
        /// </summary>
        internal string GetUploadStorageUrl(StorageLinks storageLinks)
        {
            Logger.LogEnter();
            string storage = String.Empty;
            if (storageLinks != null && storageLinks.links != null)
            {
                foreach (var link in storageLinks.links)
                {
                    if (link.rel == "storage")
                    {
                        storage = link.href;
                        break;
                    }
                }
            }

            Logger.LogExit(()=>$"storage:" + storage);
            return storage;
        }

        /// <summary>
        /// Same scan as GetUploadStorageUrl, but for the "render" relation.
        /// </summary>
        internal string GetRenderUrl(StorageLinks storageLinks)
        {
            Logger.LogEnter();
            string renderUrl = String.Empty;
            if (storageLinks != null && storageLinks.links != null)
            {
                foreach (var link in storageLinks.links)
                {
                    if (link.rel == "render")
                    {
                        renderUrl = link.href;
                        break;
                    }
                }
            }

            Logger.LogExit(()=>$"render:" + renderUrl);
            return renderUrl;
        }

        /// <summary>
        /// Returns the stored JobUrl property unchanged.
        /// </summary>
        internal string GetJobUrl()
        {
            return JobUrl;
        }

        /// <summary>
        /// Returns the stored DownloadUrl property unchanged.
        /// </summary>
        internal string GetDownloadUrl()
        {
            return DownloadUrl;
        }

        /// <summary>
        /// Reconfigures the single shared _httpProvider for the next request. The fetch loops call
        /// this again on every pass, so a retry picks up the refreshed authorization value.
        /// </summary>
        private void InitializeHttpProvider(Uri accessUri, KeyValuePair<string, string> authorization )
        {
            Logger?.LogEnter("InitializeHttpProvider requestUri:" + accessUri.AbsolutePath);
            // Protocol capability is set from the target URI first. Port and timeout below are
            // then written unconditionally, overriding anything a previous call left.
            _httpProvider.InitializeProtocolCapability(accessUri, true);
            // An existing provider logger is kept; this class's logger is only a fallback.
            if (_httpProvider.Logger == null)
            {
                _httpProvider.Logger = this.Logger;
            }
            _httpProvider.Port = 80;
            // A 30-second default. GetGen2AuthorizedPrintersAsync passes its own longer timeout
            // per call instead.
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);
            if (!String.IsNullOrEmpty(authorization.Key))
            {
                // Only the header key is logged, never the token value.
                Logger?.LogInfo(LogLevel.Info, "InitializeProvider AuthorizationHeader:"
                                + authorization.Key);
                _httpProvider.AuthorizationHeader = authorization;
            }
            else
            {
                Logger?.LogInfo(LogLevel.Info, "InitializeProvider AuthorizationHeader set to null");
                // The default KeyValuePair has null key and value. This clears a header left by an
                // earlier call, which would otherwise leak into an unauthenticated request.
                _httpProvider.AuthorizationHeader = new KeyValuePair<string, string>();
            }
            Logger?.LogExit("InitializeHttpProvider");
        }

        /// <summary>
        /// Returns null without logging when logonService is null, and throws for an empty userId.
        /// Authentication failures that end in an exception surface as LoginException. Other
        /// exceptions are logged and swallowed, and the list is returned as it stands, possibly
        /// empty.
        /// </summary>
        private async Task<List<ConnectedRemotePrinter>> GetAuthorizedClaimedPrintersAsync(ILogonService logonService, KeyValuePair<string, string> authorization, 
                                                                                            string userId, CancellationToken cancellationToken)
        {
            if (logonService == null)
            {
                return null;
            }

            Logger?.LogEnter(nameof(GetAuthorizedClaimedPrintersAsync));

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            IHttpResponseMessage responseMessage = null;
            // The list is emptied or created before the request, so a failed fetch never returns
            // printers from an earlier call.
            if(AuthorizedClaimedPrinters != null)
            {
                this.AuthorizedClaimedPrinters.Clear();
            }
            else
            {
                this.AuthorizedClaimedPrinters = new List<ConnectedRemotePrinter>();
            }

            bool retry = false;
            bool done = false;

            // Built once and reused by every token refresh in the loop.
            var getNew = new System.Collections.Generic.List<TokenLifetimeRequirement>();
            getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.getMinimumTokenLifetime, 0));

            while (!done)
            {
                var uri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.AVATAR_DEVICECLAIM_URL + "v1/ownerships?user_id=" + userId);
                InitializeHttpProvider(uri, authorization);
                try
                {
                    using (responseMessage = await _httpProvider.GetAsync(uri, cancellationToken))
                    {
                        if (responseMessage != null)
                        {
                            // First auth failure: when FetchToken succeeds, retry becomes true and
                            // the loop repeats. When FetchToken fails, retry stays false. The code
                            // then falls to EnsureSuccessStatusCode below, and if that throws, the
                            // catch turns it into a LoginException.
                            if (!retry && (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403))
                            {
                                if (await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId))
                                {
                                    var key = authorization.Key;
                                    // Keeps the header name and replaces only its value with the
                                    // fresh access code.
                                    authorization = new KeyValuePair<string, string>(key, logonService.AccessCode);
                                    retry = true;
                                }
                            }
                            else
                            {
                                // Reached on a first non-auth response or on a second auth
                                // failure. Example: 401, refresh succeeds, 401 again. Here done
                                // becomes true while retry stays true, so parsing is skipped and
                                // the emptied list is returned without an exception.
                                done = (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403);
                                if (!done)
                                {
                                    retry = false;
                                }
                            }

                            // Non-success codes such as 500 end here too. If
                            // EnsureSuccessStatusCode throws, the catch logs it and stops the
                            // loop.
                            if (!retry)
                            {
                                responseMessage.EnsureSuccessStatusCode();
                                Logger?.LogInfo(LogLevel.Debug, $" success ");
                                await ParseResponseFromGetClaimedPrintersAsync(responseMessage, authorization);
                                done = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // responseMessage still holds the last response after the using block has
                    // disposed it. Only its StatusCode, headers and text are read here to build
                    // the LoginException.
                    if (responseMessage != null)
                    {
                        if (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403)
                        {
                            Logger?.LogInfo(LogLevel.Error, $"--- GetAuthorizedClaimedPrintersAsync responseMessage.StatusCode: {responseMessage.StatusCode}");
                            throw new LoginException(ex.Message, responseMessage.StatusCode, responseMessage.ToString(), 
                                                     responseMessage.Headers, ex);
                        }
                    }

                    Logger?.LogException(nameof(GetAuthorizedClaimedPrintersAsync), ex);
                    done = true;
                }
            }

            Logger?.LogExit(()=>$"GetAuthorizedClaimedPrintersAsync {AuthorizedClaimedPrinters?.Count}");
            return AuthorizedClaimedPrinters;
        }


        /// <summary>
        /// Same retry-once pattern as GetAuthorizedClaimedPrintersAsync, but against the
        /// device-management ownerships endpoint. It returns the raw response body instead of
        /// parsing it. The result is null when logonService is null. It is an empty string when the
        /// body has no content or when a non-auth failure was logged and swallowed.
        /// AuthorizedClaimedPrinters is left untouched.
        /// </summary>
        private async Task<string> GetGen1ClaimedPrintersAsync(ILogonService logonService, KeyValuePair<string, string> authorization, 
                                                               string userId, CancellationToken cancellationToken)
        {
            if (logonService == null)
            {
                return null;
            }
            Logger?.LogEnter(nameof(GetGen1ClaimedPrintersAsync));
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            string returnStringValue = string.Empty;
            IHttpResponseMessage responseMessage = null;

            bool retry = false;
            bool done = false;

            var getNew = new System.Collections.Generic.List<TokenLifetimeRequirement>();
            getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.getMinimumTokenLifetime, 0));

            while (!done)
            {
                var uri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.DEVICE_MGMT_BASE_URL + "ownerships?ownerid=" + userId);
                InitializeHttpProvider(uri, authorization);
                try
                {
                    using (responseMessage = await _httpProvider.GetAsync(uri, cancellationToken))
                    {
                        if (responseMessage != null)
                        {                           
                            // First auth failure with a successful token fetch sets retry and
                            // loops again. A failed fetch leaves retry false and falls through to
                            // EnsureSuccessStatusCode.
                            if (!retry && (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403))
                            {
                                if (await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId))
                                {
                                    var key = authorization.Key;
                                    authorization = new KeyValuePair<string, string>(key, logonService.AccessCode);
                                    retry = true;
                                }
                            }
                            else
                            {
                                // A second auth failure ends the loop with retry still true, so
                                // the body is never read and the empty string is returned.
                                done = (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403);
                                if (!done)
                                {
                                    retry = false;
                                }
                            }

                            if (!retry)
                            {
                                responseMessage.EnsureSuccessStatusCode();
                                Logger?.LogInfo(LogLevel.Debug, $" success ");
                                // A response without content still counts as done, leaving the
                                // empty string.
                                if (responseMessage.Content != null)
                                {
                                    returnStringValue = await responseMessage.Content.ReadAsStringAsync();
                                }
                                done = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same conversion as in GetAuthorizedClaimedPrintersAsync: a thrown auth
                    // status becomes a LoginException, while anything else is logged and ends the
                    // loop.
                    if (responseMessage != null)
                    {
                        if (responseMessage.StatusCode == 400 || responseMessage.StatusCode == 401 || responseMessage.StatusCode == 403)
                        {
                            Logger?.LogInfo(LogLevel.Error, $"--- GetGen1ClaimedPrintersAsync responseMessage.StatusCode: {responseMessage.StatusCode}");
                            throw new LoginException(ex.Message, responseMessage.StatusCode, responseMessage.ToString(), 
                                                     responseMessage.Headers, ex);
                        }
                    }

                    Logger?.LogException(nameof(GetGen1ClaimedPrintersAsync), ex);
                    done = true;
                }
            }

            Logger?.LogExit(()=>$"GetGen1ClaimedPrintersAsync ret: " + returnStringValue);
            return returnStringValue;
        }

        /// <summary>
        /// Unlike the two ownership fetches, every failure here propagates to the caller. A refused
        /// token fetch or a second auth failure throws LoginException, and other non-success codes
        /// go through EnsureSuccessStatusCode. Gen2StorageLinks is reset to null at the start.
        /// </summary>
        private async Task<List<ConnectedRemotePrinter>> GetGen2AuthorizedPrintersAsync(ILogonService logonService, KeyValuePair<string, string> authorization, 
                                                                                        string userId,  CancellationToken cancellationToken = default)
        {
            if (logonService == null)
            {
                return null;
            }
           
            Logger?.LogEnter(nameof(GetGen2AuthorizedPrintersAsync));

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            int responseStatus = 0;
            TimeSpan overrideTimeout = TimeSpan.FromSeconds(30);
            // Reset before the request, so stale storage links from a previous call never survive.
            Gen2StorageLinks = null;

            if(AuthorizedClaimedPrinters != null)
            {
                this.AuthorizedClaimedPrinters.Clear();
            }
            else
            {
                this.AuthorizedClaimedPrinters = new List<ConnectedRemotePrinter>();
            }

            string apiVersion = "api/3";
            // Replaces the 30-second value above. This 60-second timeout is passed only to the
            // first GET of each pass.
            overrideTimeout = TimeSpan.FromSeconds(60);
            bool retry = false;
            bool done = false;

            var getNew = new System.Collections.Generic.List<TokenLifetimeRequirement>();
            getNew.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.getMinimumTokenLifetime, 0));

            while (!done)
            {
                var serverPath = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.HPC3_API_BASE_URI + apiVersion +"/helper/print-anywhere/authorized-printers";
                var uri = new Uri(serverPath);
                InitializeHttpProvider(uri, authorization);
                try
                {
                    // The service may answer 200 with the printer list or 302 pointing elsewhere.
                    using (IHttpResponseMessage response = await _httpProvider.GetAsync(uri, cancellationToken, overrideTimeout))
                    {
                        if (response != null)
                        {
                            responseStatus = response.StatusCode;

                            if (responseStatus == 200)
                            {                                
                                Logger?.LogInfo(LogLevel.Debug, "responseMessage success ");                                
                                // The parsed list replaces the property outright, instead of
                                // adding to the cleared list.
                                this.AuthorizedClaimedPrinters = await ParseResponseFromGetAuthorizedPrintersAsync(response, authorization);
                                done = true;
                            }
                            else if (responseStatus == 302)
                            {
                                if (response.LocationHeader != null)
                                {
                                    // A relative Location is resolved against the request URI. For
                                    // example, "/next" becomes that path on the same host. The
                                    // follow-up GET has no timeout override, so it uses the
                                    // provider's 30-second default.
                                    var locationUri = response.LocationHeader.IsAbsoluteUri ? response.LocationHeader : new Uri(uri, response.LocationHeader);
                                    using (var response2 = await _httpProvider.GetAsync(locationUri, cancellationToken))
                                    {
                                        // If the redirected response has no content, done stays
                                        // false. The block below then treats the original 302 as a
                                        // non-auth status, sets done and calls
                                        // EnsureSuccessStatusCode on it.
                                        if(response2?.Content != null)
                                        {
                                            response2.EnsureSuccessStatusCode();
                                            Logger?.LogInfo(LogLevel.Debug, "response2 success ");
                                            this.AuthorizedClaimedPrinters = await ParseResponseFromGetAuthorizedPrintersAsync(response2, authorization);
                                            done = true;
                                        }
                                    }
                                }
                            }

                            if (!done)
                            {
                                if (responseStatus == 400 || responseStatus == 401 || responseStatus == 403)
                                {
                                    if (!retry)
                                    {
                                        // When the fetch fails, the refusal leaves as a
                                        // LoginException.
                                        if (!await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId))
                                        {
                                            throw new LoginException(nameof(GetGen2AuthorizedPrintersAsync), responseStatus,
                                                                     response.ToString(), response.Headers);
                                        }
                                        var key = authorization.Key;
                                        authorization = new KeyValuePair<string, string>(key, logonService.AccessCode);
                                        retry = true;
                                        // Skips straight to a new pass, which reinitializes the
                                        // provider with the refreshed header.
                                        continue;
                                    }
                                    else
                                    {
                                        // A second auth failure after one refresh is final.
                                        throw new LoginException(nameof(GetGen2AuthorizedPrintersAsync), responseStatus,
                                                                 response.ToString(), response.Headers);
                                    }
                                }
                                else
                                {
                                    // done is set first so the loop ends even if
                                    // EnsureSuccessStatusCode returns without throwing.
                                    done = true;
                                    response.EnsureSuccessStatusCode();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrows with the original stack, so HTTP and login errors reach the caller
                    // unchanged.
                    throw;
                }
            }

            Logger?.LogExit(()=>$"GetGen2AuthorizedPrintersAsync {AuthorizedClaimedPrinters?.Count}");
            return AuthorizedClaimedPrinters;
        }
    }
}
