/*
 * Handles remote print jobs for the connected service: polling render status with token refresh,
 * downloading rendered output into local storage, round-tripping job records as XML, and copying
 * job settings into IPP job info. Private helpers upload a local file to cloud storage, look up
 * claimed printers, refresh device status and send a manage-access request. Each request first
 * calls InitializeHttpProvider on the shared _httpProvider for its target URI, so a request reuses
 * whatever that call set up. The usual flow is: upload to storage, which yields render links, then
 * poll status, then download. Logger may be null, so every log call uses the null-conditional
 * operator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml.Serialization;
using IXVEVO.Jarvis;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Http;
using System.Diagnostics;
using IXVEVO.ExtensionsVm.Conventions;
using System.Net;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;

namespace IXVEVO.HpConnected
{
    public partial class ConnectedService : IConnectedService
    {
        /// <summary>
        /// Wraps the overload that takes an authorization pair with token handling and a bounded
        /// retry. A null logonService returns null, while a null job or URI only logs and returns
        /// the job as passed. When the first FetchToken call fails, the loop is never entered and
        /// the job comes back unchanged.
        /// </summary>
        public async Task<IConnectedRemoteJob> GetRenderJobStatus(ILogonService logonService, IConnectedRemoteJob remoteJob, Uri jobStatusUri)
        {

            if (logonService == null)
            {
                return null;
            }

            Logger?.LogEnter();

            if (remoteJob != null && jobStatusUri != null)
            {
                var done = false;
                // Bounds the loop. Example: a 401 on the first call drops retries from 2 to 1 and
                // forces a fresh access token. A second 401 drops it to 0 and ends the loop, so
                // the overload runs at most twice.
                var retries = 2;
                // This first check passes an empty requirement list. Only a later retry asks for a
                // new access token through getNew.
                var isValid = await logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId);
                if (isValid)
                {
                    var getNew = new List<TokenLifetimeRequirement>()
                    {
                        new TokenLifetimeRequirement(TokenLifetimeRequirementType.AccessToken),
                    };

                    while (!done && retries > 0)
                    {
                        if (!isValid)
                        {
                            isValid = await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId);
                        }

                        if (isValid)
                        {
                            var authorization = logonService.GetCurrentAuthorization();
                            try
                            {
                                // A default pair means no authorization is available. The call is
                                // skipped, yet done is still set, so the job is returned as it
                                // was.
                                if (!authorization.Equals(new KeyValuePair<string, string>()))
                                {
                                    // The result replaces remoteJob, so each successful poll hands
                                    // back the overload's updated job object.
                                    remoteJob = await GetRenderJobStatus(authorization, remoteJob, jobStatusUri);
                                }
                                done = true;
                            }
                            catch (LoginException lex)
                            {
                                done = true;
                                if (lex.StatusCode == (int)HttpStatusCode.Unauthorized || lex.StatusCode == (int)HttpStatusCode.Forbidden)
                                {
                                    retries--;
                                    done = false;
                                    isValid = false;
                                }
                            }
                        }
                        else
                        {
                            // A failed token refresh also uses up a retry, so the loop cannot spin
                            // when the token cannot be renewed.
                            retries--;
                        }
                    }
                }
            }
            else
            {
                if (remoteJob == null)
                {
                    Logger?.LogError("remoteJob is null or empty");
                }
                if (jobStatusUri == null)
                {
                    Logger?.LogError("jobStatusUri is null or empty");
                }
            }

            Logger?.LogExit();

            return remoteJob;
        }


        /// <summary>
        /// Fetches the bytes at the job's retrieval link and writes them to fileToSave's path,
        /// replacing any existing file. It returns the same job on success and null when any step
        /// throws. An empty response body writes no file but still returns the job.
        /// </summary>
        public async Task<IConnectedRemoteJob> DownloadRenderedJob(IConnectedRemoteJob remoteJob, IHPFile fileToSave)
        {
            var succeeded = false;
            if (!string.IsNullOrEmpty(remoteJob.JobRetrievalLink) && fileToSave != null)
            {
                IHPFolder stgFolder = null;
                // Stays "Default" only when no file system is available. Otherwise the file name
                // is taken from fileToSave.Path, and the folder is resolved from its directory
                // part.
                var filename = "Default";
                if (fileToSave != null && _fileSystem != null)
                {
                    var dirPath = System.IO.Path.GetDirectoryName(fileToSave.Path);
                    stgFolder = await _fileSystem.GetFolderFromPathAsync(dirPath, default(CancellationToken));
                    filename = System.IO.Path.GetFileName(fileToSave.Path);
                }


                var jobRetrievalUri = new Uri(remoteJob.JobRetrievalLink);
                // A default authorization pair is passed here, so this request is set up without
                // the token pair the status poll uses.
                InitializeHttpProvider(jobRetrievalUri, default(KeyValuePair<string, string>));
                // Runs before GetAsync so the cache setting applies to this very request.
                await _httpProvider.SetCachePeriodForUri(jobRetrievalUri, -1, null);
                try
                {
                    using (var responseMessage = await _httpProvider.GetAsync(remoteJob.JobRetrievalLink))
                    {
                        if (responseMessage != null)
                        {
                            // A non-success status throws here; the catch logs it and the method
                            // returns null, so a failed download can be told apart from a
                            // successful one by the return value.
                            responseMessage.EnsureSuccessStatusCode();
                            Logger?.LogInfo(LogLevel.Debug, " success ");

                            byte[] byteArrayResponse = await responseMessage.Content.ReadAsByteArrayAsync();
                            if (byteArrayResponse.Length > 0)
                            {
                                // ReplaceExisting means a repeat download of the same job
                                // overwrites the earlier output instead of failing or creating a
                                // second file.
                                var stgFile = await stgFolder.CreateFileAsync(filename, JStorageCreationCollisionOption.ReplaceExisting);
                                if (stgFile != null)
                                {
                                    // The using block disposes the stream before CloseAsync runs,
                                    // so all writes are finished before the file is closed.
                                    using (var fs = await stgFile.OpenAsync(JStorageFileAccess.ReadWrite).ConfigureAwait(false))
                                    {
                                        if (fs != null)
                                        {
                                            await fs.WriteAsync(byteArrayResponse, 0, byteArrayResponse.Length).ConfigureAwait(false);
                                        }
                                    }
                                    await stgFile.CloseAsync();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException("DownloadRenderedJob", ex);
                    // Nulling the job here is how callers detect failure, since exceptions do not
                    // escape this method.
                    remoteJob = null;
                }
            }
            else
            {
                Logger?.LogError("DownloadRenderedJob no download url found");
                succeeded = false;
            }

            Logger?.LogExit(() => $"returns {succeeded}");
            return remoteJob;
        }

        /// <summary>
        /// Produces XML for a job with XmlSerializer. Returns an empty string for a null job or
        /// when serialization throws.
        /// </summary>
        public string SerializeRemoteJob(IConnectedRemoteJob job)
        {
            string jobStr = string.Empty;
            if (job != null)
            {
                using (StringWriter sw = new StringWriter())
                {
                    try
                    {
                        // The serializer is built for the concrete ConnectedRemoteJob type. An
                        // IConnectedRemoteJob backed by another type makes Serialize throw, which
                        // the catch turns into an empty result.
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConnectedRemoteJob));
                        xmlSerializer.Serialize(sw, job);
                        jobStr = sw.ToString();
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogException("exception caught", ex);
                    }
                }
            }
            return jobStr;
        }
        /// <summary>
        /// Inverse of SerializeRemoteJob. An empty string, malformed XML or XML for another root
        /// type yields null instead of throwing.
        /// </summary>
        public IConnectedRemoteJob DeserializeRemoteJob(string xmlString)
        {
            ConnectedRemoteJob deserializeCopyJob = null;
            if (!string.IsNullOrEmpty(xmlString))
            {
                try
                {
                    XmlSerializer xsJobInfo = new XmlSerializer(typeof(ConnectedRemoteJob));
                    using (TextReader readerJobInfo = new StringReader(xmlString))
                    {
                        deserializeCopyJob = (ConnectedRemoteJob)xsJobInfo.Deserialize(readerJobInfo);
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException("DeserializeJobInfo exception ", ex);
                }
            }
            return deserializeCopyJob;
        }

        /// <summary>
        /// Copies print settings and links from the remote job onto jobInfo and returns that same
        /// instance, changed in place. If either argument is null, null is returned and nothing is
        /// written.
        /// </summary>
        public IIppJobInfo UpdateJobInfoFromRemoteJob(IConnectedRemoteJob remoteJob, IIppJobInfo jobInfo)
        {
            if (jobInfo == null)
            {
                return null;
            }
            if (remoteJob == null)
            {
                return null;
            }

            jobInfo.DocFormat = remoteJob.MimeType;
            jobInfo.Sides = remoteJob.Sides;
            jobInfo.Media = remoteJob.Media;
            jobInfo.MediaSource = remoteJob.MediaSource;
            jobInfo.MediaType = remoteJob.MediaType;
            jobInfo.Copies = remoteJob.Copies;
            jobInfo.jobID = remoteJob.JobID;
            jobInfo.PrintColorMode = remoteJob.PrintColorMode;
            jobInfo.jobImpressions = remoteJob.JobImpressions;
            if (string.IsNullOrEmpty(remoteJob?.DocumentName))
            {
                // Splitting on both separators handles Windows and Unix paths. Example:
                // "C:\jobs\card_photo_ipp.jpg" gives "card_photo_ipp.jpg", and the next line turns
                // it into "card.jpg".
                var nameOfFile = remoteJob.LocalFilePath.Split(new char[] { '\\', '/' }).LastOrDefault();
                nameOfFile = nameOfFile.Replace("_photo_ipp.", ".");
                jobInfo.DocumentName = nameOfFile;
            }
            else
            {
                jobInfo.DocumentName = remoteJob.DocumentName;
            }
            // JobName is built from the final DocumentName, so it follows whichever branch above
            // was taken.
            jobInfo.JobName = "HpSmart-" + jobInfo.DocumentName;

            jobInfo.OrientationRequested = remoteJob.OrientationRequested;
            jobInfo.PrintQuality = remoteJob.PrintQuality;
            jobInfo.jobUri = remoteJob.JobUriLink;
            // The job's JobLink becomes PrintJobRetrieval and its DownloadLink becomes
            // DocumentUri. These are distinct fields despite the similar names.
            jobInfo.PrintJobRetrieval = remoteJob.JobLink;
            jobInfo.DocumentUri = remoteJob.DownloadLink;
            return jobInfo;
        }

        /// <summary>
        /// Makes no request and ignores logonService. It returns the cached Gen2StorageLinks value,
        /// which is null when nothing has been stored.
        /// </summary>
        public async Task<StorageLinks> GetApV2Links(
            ILogonService logonService)
        {
            if (Gen2StorageLinks != null)
            {
                return Gen2StorageLinks;
            }
            return null;
        }

        /// <summary>
        /// Reports whether a claimed printer is usable, skipping any whose make and model contain
        /// an excluded string. Matching is a case-insensitive substring test. A null printer list
        /// returns false, and so does an empty one, because the loop never runs.
        /// </summary>
        public bool CheckAnyClaimedPrinterPresent(string[] excludeList = null)
        {
            if (AuthorizedClaimedPrinters == null)
            {
                return false;
            }

            var any = false;
            foreach (var printer in AuthorizedClaimedPrinters)
            {
                // With no exclude list, only the first printer is checked: the result is true
                // exactly when its Printer_info is present.
                if (excludeList == null || excludeList.Length == 0)
                {
                    any = printer.Printer_info != null ? true : false;
                    break;
                }
                else
                {
                    any = true;
                    foreach (var item in excludeList)
                    {
                        // A printer with null Printer_info makes this comparison null, which is
                        // never >= 0, so such a printer is not excluded and counts as present.
                        if (printer.Printer_info?.Make_and_model.IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            any = false;
                        }
                    }
                    // Stops at the first printer that matched no exclusion. Example: with
                    // {"laser"} and printers "Office Laser 1" then "Ink 2", the first sets any to
                    // false and the second returns true. If every printer is excluded, the last
                    // one's false stands.
                    if (any == true)
                    {
                        break;
                    }
                }
            }
            return any;
        }

        #region "private helpers"
        
        /// <summary>
        /// Returns null when the key or cloudId is empty. Otherwise it returns a printer built from
        /// an empty AuthorizedPrinter with a fresh state, after awaiting a storage-link lookup
        /// whose result is not stored on that printer.
        /// </summary>
        private async Task<ConnectedRemotePrinter> TempGetAuthorizedClaimedPrinterByCloudID(KeyValuePair<string, string> authorization, string cloudId)
        {
            ConnectedRemotePrinter remotePrinter = null;
            if (!string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(cloudId))
            {
                var claimedPrintState = new ClaimedPrinterState();
                remotePrinter = new ConnectedRemotePrinter(new AuthorizedPrinter() )
                {
                    claimedPrinterState = claimedPrintState,
                };

                await GetEdsLinks(authorization, cloudId);
                return remotePrinter;
            }
            return remotePrinter;
        }
        private async Task<List<ConnectedRemotePrinter>> TempGetAuthorizedClaimedPrintersByUserId(ILogonService logonService, KeyValuePair<string, string> authorization, string userId)
        {
            List<ConnectedRemotePrinter> gen2AuthorizedPrinters = null;
            // An empty authorization key falls back to the logon service's current authorization
            // before the guard below checks the key again.
            if (string.IsNullOrEmpty(authorization.Key))
            {
                authorization = logonService.GetCurrentAuthorization();
            }

            if (!string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(userId))
            {
                var tag = userId;
                // Maps the tag onto the lower-case value sent to GetGen2AuthorizedPrintersAsync.
                // Example: "baseII", "baseNoII" and "Base" all become "base". Any tag not listed
                // passes through unchanged.
                switch (tag)
                {
                    case "baseII":
                    case "baseNoII":
                    case "Base":
                        userId = "base";
                        break;
                    case "UCDE":
                        userId = "ucde";
                        break;
                    case "HpPlus":
                        userId = "hpplus";
                        break;
                }

                gen2AuthorizedPrinters = await GetGen2AuthorizedPrintersAsync(logonService, authorization, userId, CancellationToken.None);
                if (gen2AuthorizedPrinters != null && gen2AuthorizedPrinters.Count > 0)
                {
                    foreach (var printer in gen2AuthorizedPrinters)
                    {
                        // Reads Printer_info.Printer_id inside the lambda, so the logger evaluates
                        // it only if it builds this message.
                        Logger?.LogInfo(LogLevel.Info, () => $"Claimed printers found {printer.Printer_info.Printer_id}");
                    }
                }
            }
            return gen2AuthorizedPrinters;
        }

        /// <summary>
        /// Builds a bare job holding only the two links. Every other field keeps its default value.
        /// </summary>
        private IConnectedRemoteJob TempCreateRemoteJob(string upload_url, string download_url)
        {
            var remoteJob = new ConnectedRemoteJob()
            {
                UploadLink = upload_url,
                DownloadLink = download_url,
            };
            return remoteJob;

        }
    
        /// <summary>
        /// Posts a manage-printer request and returns the response body, or null on failure. It
        /// refreshes the token once on a 401. A 400, 401 or 403 that reaches the catch is rethrown
        /// as LoginException, while any other failure is logged and returns null.
        /// </summary>
        private async Task<String> PostGen2ManageAccessAsync(ILogonService logonService, String ownershipId, CancellationToken cancellationToken)
        {
            if (logonService == null)
            {
                return null;
            }

            Logger?.LogEnter("PostGen2ManageAccessAsync");
            IHttpResponseMessage responseMessage = null;
            string responseAsString = null;
            if (!String.IsNullOrWhiteSpace(ownershipId))
            {
                // Tracks whether the single allowed token refresh has already been used, so a
                // second 401 cannot loop forever.
                var retry = false;

                var systemInfo = new SystemInfo();
                var langCode = systemInfo.GetCurrentLanguage();
                var countryCode = systemInfo.GetCurrentRegion().ToLower();

                var done = false;
                while (!done)
                {
                    String redirectUrl = CommonConventionsPerServer.Singleton.HELPCENTER_REDIRECT_URL;
                    // The body is rebuilt on every pass, so a retry after FetchToken picks up the
                    // renewed logonService.AccessCode.
                    string requestContent = "{ \"endpoint\":\"managePrinter\", \"endpoint_version\":\"1.0\"," +
                        "\"auto_redirect\":\"false\", \"language_code\":\"" + langCode + "\", \"country_code\":\"" + countryCode + "\", " +
                        "\"client_platform\":\"desktop\", \"client_id\":\"" + CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_ID + "\", " +
                        "\"wpp_access_token\":\"" + logonService.AccessCode + "\", " +
                        "\"client_secret\":\"" + CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_SECRET + "\"," +
                        "\"parameters\":{" +
                        "\"ownership_id\":\"" + ownershipId + "\", " +
                        "\"client_callback_url\":\"" + redirectUrl + "\"" +
                        "}}";
                    Logger?.LogInfo(LogLevel.Debug, () => "request: managePrinter ownership_id:" + ownershipId);

                    Uri apiUri = new Uri(CommonConventionsPerServer.Singleton.HELP_CENTER_INTEGRATE_URL);
                    InitializeHttpProvider(apiUri, new KeyValuePair<string, string>("Bearer", CommonConventionsPerServer.Singleton.HPSMARTCOM_CLIENT_ID));
                    using (var content = _httpProvider.CreateContent(requestContent))
                    {
                        content.ContentTypeHeader = "application/json";
                        try
                        {
                            using (IHttpResponseMessage response = await _httpProvider.PostAsync(apiUri, content, cancellationToken))
                            {
                                if (response != null)
                                {
                                    responseMessage = response;
                                    Logger?.LogInfo(LogLevel.Debug, " success ");



                                    // On the first 401, a successful token refresh sets retry and
                                    // the request is sent again. If the refresh fails, retry stays
                                    // false, EnsureSuccessStatusCode throws, and the catch
                                    // rethrows it as LoginException.
                                    if (!retry && responseMessage.StatusCode == (int)HttpStatusCode.Unauthorized)
                                    {
                                        // attempt to update the access token on our own
                                        var getNew = new List<TokenLifetimeRequirement>()
                                    {
                                        new TokenLifetimeRequirement(TokenLifetimeRequirementType.AccessToken),
                                    };
                                        if (await logonService.FetchToken(getNew, false, logonService.CurrentTenancy?.OrgId))
                                        {
                                            retry = true;
                                        }
                                    }
                                    else if (responseMessage.StatusCode == (int)HttpStatusCode.Unauthorized)
                                    {
                                        // This is a 401 after the refresh. retry is still true, so
                                        // the continue below is hit with done set, and the loop
                                        // exits with a null result.
                                        done = true;
                                    }
                                    else
                                    {
                                        retry = false;
                                    }

                                    if (retry)
                                    {
                                        // Leaving the using block disposes this response before
                                        // the next attempt is posted.
                                        continue;
                                    }

                                    // Any non-success status left at this point throws into the
                                    // catch, which maps 400, 401 and 403 to LoginException.
                                    responseMessage.EnsureSuccessStatusCode();

                                    responseAsString = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                                    Logger?.LogInfo(LogLevel.Debug, () => "responseMessage success " + responseAsString);
                                    done = true;
                                }
                                else
                                {
                                    Logger?.LogError("response is null");
                                    done = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Status codes are read from the last response received. A failure
                            // before any response arrived is only logged.
                            if (responseMessage != null)
                            {
                                if (responseMessage.StatusCode == (int)HttpStatusCode.BadRequest
                                          || responseMessage.StatusCode == (int)HttpStatusCode.Unauthorized
                                          || responseMessage.StatusCode == (int)HttpStatusCode.Forbidden)
                                {
                                    Logger?.LogInfo(LogLevel.Verbose, $"--- PostGen2ManageAccessAsync responseMessage.StatusCode: {responseMessage.StatusCode}");
                                    throw new LoginException(ex.Message, responseMessage.StatusCode, responseMessage.ToString(), responseMessage.Headers, ex);
                                }
                            }

                            Logger?.LogException("PostGen2ManageAccessAsync", ex);
                            done = true;
                        }
                    }
                }
            }
            else
            {
                Logger?.LogError(() => "ownershipId:" + ownershipId + "  is null");
            }
            Logger?.LogExit(() => "PostGen2ManageAccessAsync " + responseAsString);
            return responseAsString;
        }

        /// <summary>
        /// Replaces the printer's settings only when the fetch returns something, so a failed fetch
        /// keeps the previous settings.
        /// </summary>
        private async Task UpdateDeviceSettings(KeyValuePair<string, string> authorization, ConnectedRemotePrinter remotePrinter)
        {
            if (remotePrinter != null && !string.IsNullOrEmpty(authorization.Key))
            {
                var printerSettings = await GetDeviceSettings(authorization, remotePrinter.LinkPrinterSettings);
                if (printerSettings != null)
                {
                    remotePrinter.claimedPrinterSettings = printerSettings;
                }
            }

        }

        /// <summary>
        /// Stores the device status and derives the detailed-status link from it.
        /// UpdateDeviceDetailedStatus needs that link, so this must run first.
        /// </summary>
        private async Task UpdateDeviceStatus(KeyValuePair<string, string> authorization, ConnectedRemotePrinter remotePrinter)
        {
            Logger?.LogEnter();
            if (remotePrinter != null && !string.IsNullOrEmpty(authorization.Key))
            {
                Logger?.LogInfo(LogLevel.Verbose, "got key");
                var status = await GetDeviceStatus(authorization, remotePrinter.LinkPrinterStatusFromInfo);
                if (status != null)
                {
                    Logger?.LogInfo(LogLevel.Verbose, "status not null");
                    remotePrinter.Device_status = status;
                    remotePrinter.LinkDetailedStatusFromStatus = GetStatusDetailsLinkFromStatus(status);
                }
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Does nothing until UpdateDeviceStatus has filled LinkDetailedStatusFromStatus. On a null
        /// result it keeps the earlier detailed status.
        /// </summary>
        private async Task UpdateDeviceDetailedStatus(KeyValuePair<string, string> authorization, ConnectedRemotePrinter remotePrinter)
        {
            if (remotePrinter != null && !string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(remotePrinter.LinkDetailedStatusFromStatus))
            {
                var detailedStatus = await GetDeviceDetailedStatus(authorization, remotePrinter.LinkDetailedStatusFromStatus);
                if (detailedStatus != null)
                {
                    remotePrinter.claimedPrinterDetailedStatus = detailedStatus;
                }
            }
        }

        /// <summary>
        /// Guards GetEdsLinksAsync, returning null without a request when the key or cloudId is
        /// empty.
        /// </summary>
        private async Task<StorageLinks> GetEdsLinks(KeyValuePair<string, string> authorization, string cloudId)
        {
            StorageLinks edsLinks = null;
            if (!string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(cloudId))
            {
                edsLinks = await GetEdsLinksAsync(authorization, cloudId);
            }
            return edsLinks;
        }

        /// <summary>
        /// Resolves the local file, fetches storage links for cloudId, uploads the file, and fills
        /// in the job's storage and render links. A failure at any step returns null.
        /// </summary>
        private async Task<IConnectedRemoteJob> UploadToStorage(KeyValuePair<string, string> authorization, string cloudId, string localFilePath)
        {
            Logger?.LogEnter();
            IConnectedRemoteJob remoteJob = null;
            bool succeeded = false;

            if (!string.IsNullOrEmpty(localFilePath))
            {
                var theFile = await _fileSystem.GetFileFromPathAsync(localFilePath, default(CancellationToken));
                if (theFile != null && !string.IsNullOrEmpty(authorization.Key) && !string.IsNullOrEmpty(cloudId))
                {
                    var storageLinks = await GetEdsLinksAsync(authorization, cloudId);
                    if (storageLinks != null)
                    {
                        string storageUrl = GetUploadStorageUrl(storageLinks);
                        var renderUrl = GetRenderUrl(storageLinks);
                        remoteJob = await UploadToStorageAsync(authorization, theFile, storageUrl, cloudId, CancellationToken.None);
                        if (remoteJob != null)
                        {
                            remoteJob.StorageLink = storageUrl;
                            //render 2pdf or 2 print call
                            remoteJob.RenderToPrintLink = renderUrl.Replace("{job_type}", "render_to_print");
                            remoteJob.RenderToPdfLink = renderUrl.Replace("{job_type}", "render_to_pdf");
                            succeeded = true;
                            Logger?.LogInfo(LogLevel.Info, "File Uploaded");
                        }
                    }
                }
            }
            Logger?.LogExit(() => $"returns {succeeded}");
            return remoteJob;
        }

        #endregion
    }
    
}
