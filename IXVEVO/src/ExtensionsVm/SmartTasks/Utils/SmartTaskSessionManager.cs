/*
 * Manages cloud sessions that link a signed-in account to a device for syncing. EnableSyncing
 * builds a Session from the device UUID, the account email and a claim postcard read from the
 * device, then posts it through the swagger client. EvaluateSessionSupport posts the same kind of
 * session to an evaluation endpoint. DisableSyncing looks the session up by device UUID and
 * deletes it through its "removeSession" link using the HTTP provider. Each remote call sends a
 * bearer header built from the logon access code; ApiException and TaskCanceledException are
 * rethrown after logging, while other failures become null or false.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Jarvis.Auth;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.SmartTasks;
using IXVEVO.Jarvis.Logger;


namespace IXVEVO.ExtensionsVm.SmartTasks.Utils
{
    public class SmartTaskSessionManager
    {
        /// <summary>
        /// Only DeleteSession uses the HTTP provider; the swagger client serves the create, lookup
        /// and evaluate calls.
        /// </summary>
        private readonly IHttpProvider _httpProvider;
        private readonly SessionsSwaggerClient _sessionsSwaggerClient;
        private readonly ILogHelper _logger;

        public SmartTaskSessionManager(IHttpProvider httpProvider, SessionsSwaggerClient sessionsSwaggerClient, ILogHelper logger)
        {
            _logger = logger;
            _httpProvider = httpProvider;
            _sessionsSwaggerClient = sessionsSwaggerClient;
        }

        /// <summary>
        /// Builds the request body locally without contacting the sessions service. Returns null
        /// for a null device; otherwise the session may still carry a null postcard or target.
        /// </summary>
        private async Task<Session> ConstructSession(ILogonService logonService, DeviceDataContract device, IDeviceManager deviceManager)
        {
            _logger?.LogEnter("Enter ConstructSession");
            if (device == null)
            {
                return null;
            }

            // GetPostcard reports its own failures as null, so a session can be built and sent
            // without a claim postcard.
            var clPostCard = await GetPostcard(device, deviceManager);
            // Removes every "urn:" and "uuid:" occurrence, so "urn:uuid:1234" becomes "1234".
            var deviceUuid = device.Uuid?.Replace("urn:", "").Replace("uuid:", "");

            var session = new Session
            {
                Version = "1.0.0",
                TargetFriendlyName = logonService?.EmailAddress,
                Target = deviceUuid,
                ClaimPostcard = clPostCard,
                Expiration = 0,
                State = SessionState.Active
            };

            _logger?.LogExit("Exit ConstructSession");
            return session;
        }

        /// <summary>
        /// Takes the swagger client as a parameter; EnableSyncing passes the injected one and only
        /// calls this with a non-null device.
        /// </summary>
        private async Task<Session> CreateSession(ILogonService logonService, SessionsSwaggerClient sessionsSwaggerClient, DeviceDataContract device, IDeviceManager deviceManager)
        {
            _logger?.LogEnter("Enter CreateSession");
            if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
            {
                _logger?.LogError("Invalid logon credentials");
                return null;
            }

            // The session is built before the try block, so errors from this step are not caught
            // here.
            var session = await ConstructSession(logonService, device, deviceManager);

            try
            {
                var sr = await sessionsSwaggerClient.CreateSessionUsingPOSTAsync($"Bearer {logonService.AccessCode}", session);
                // Only status 200 yields the server's session; any other status gives null.
                if (sr.StatusCode == (int)HttpStatusCode.OK)
                {
                    return sr.Result;
                }
                return null;
            }
            catch (Exception e)
            {
                _logger?.LogException($"CreateSession", e);
                // Rethrows API and cancellation errors to the caller after logging. Every other
                // exception is swallowed and returns null.
                if (e is ApiException || e is TaskCanceledException)
                {
                    throw;
                }
                return null;
            }
            finally
            {
                _logger?.LogExit("Exit CreateSession");
            }
        }

        /// <summary>
        /// Prefers the postcard already stored on the device. If it is blank, devices supporting
        /// the CDM cloud service need an available CDM token and a successful Gen2 fetch. Other
        /// devices use the claim-postcard call. Any exception yields null.
        /// </summary>
        private async Task<string> GetPostcard(DeviceDataContract device, IDeviceManager deviceManager)
        {
            _logger?.LogEnter("Enter GetPostcard");
            try
            {
                if (device == null)
                {
                    return null;
                }

                string postcard = null;

                if (string.IsNullOrWhiteSpace(device.Postcard))
                {
                    if (await deviceManager.DeviceOperationService.IsCdmCloudServiceSupported(device))
                    {
                        if (deviceManager.DeviceOperationService.IsCdmTokenAvailable(device))
                        {
                            string cdmPostcard = null;
                            StringResponseResult resp = null;
                            // The results arrive through the two callbacks, which assign the
                            // captured locals; the boolean only says whether the fetch succeeded.
                            if (await deviceManager.DeviceOperationService.GetCdmGen2CloudServicePostcard(device,
                                (pc) => cdmPostcard = pc, (value) => resp = value))
                            {
                                // A postcard is accepted only if it is non-blank and the response
                                // content type is not "application/jose"; the accepted value is
                                // then Base64-encoded, while the other paths return the postcard
                                // unchanged.
                                if (!string.IsNullOrWhiteSpace(cdmPostcard) && resp != null && !resp.ContentTypeHeader.Contains("application/jose"))
                                    postcard = cdmPostcard.ToBase64String();
                            }
                        }
                    }
                    else
                    {
                        // The returned value is not checked; postcard stays null unless the
                        // callback assigns it.
                        await deviceManager.DeviceOperationService.GetGen2CloudServiceClaimPostcard(device,
                            (pc) => postcard = pc);
                    }

                }
                else
                {
                    postcard = device.Postcard;
                }

                return postcard;
            }
            catch (Exception e)
            {
                _logger?.LogException($"GetPostcard", e);
                return null;
            }
            finally
            {
                _logger?.LogExit("Exit GetPostcard");
            }
        }

        /// <summary>
        /// Deletes through the link advertised by the session rather than a fixed endpoint. A
        /// session with no "removeSession" link returns false without a request.
        /// </summary>
        private async Task<bool> DeleteSession(ILogonService logonService, Session session)
        {
            _logger?.LogEnter("Enter DeleteSession");
            if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
            {
                _logger?.LogError("Invalid logon credentials");
                return false;
            }

            try
            {
                var link = session.Links.FirstOrDefault(l => l.Rel == "removeSession");
                if (link == null)
                {
                    return false;
                }

                var url = link.Href;

                // The provider is reconfigured for each delete: protocol from the link URL, secure
                // flag from an "https" scheme, and the bearer header as a default header.
                _httpProvider.InitializeProtocolCapability(url, true);
                _httpProvider.IsSecure = url.Scheme == "https";

                _httpProvider.AddDefaultRequestHeader("Authorization", $"Bearer {logonService.AccessCode}");

                // Bounds the request by the provider's own timeout; expiry surfaces as a
                // cancellation exception, which the catch rethrows.
                using (var cts = new CancellationTokenSource(_httpProvider.Timeout))
                using (var httpResponseMessage = await _httpProvider.DeleteAsync(url, cts.Token))
                {
                    if (httpResponseMessage != null)
                    {
                        if (httpResponseMessage.LastError != null)
                        {
                            // A transport error recorded on the response is thrown so the catch
                            // below decides whether it propagates or becomes false.
                            throw httpResponseMessage.LastError;
                        }
                        if (httpResponseMessage.StatusCode == (int)HttpStatusCode.OK)
                        {
                            return true;
                        }
                        // Any non-200 status becomes an ApiException carrying that code, which the
                        // catch rethrows to the caller.
                        throw new ApiException("", httpResponseMessage.StatusCode, "", null, null);
                    }
                }
                // Reached only when the provider returned no response message.
                return false;
            }
            catch (Exception e)
            {
                _logger?.LogException($"DeleteSession", e);
                if (e is ApiException || e is TaskCanceledException)
                {
                    throw;
                }
                return false;
            }
            finally
            {
                _logger?.LogExit("Exit DeleteSession");
            }
        }

        /// <summary>
        /// Looks up the device's existing session by its UUID, normalized the same way as in
        /// ConstructSession, and returns it only on status 200.
        /// </summary>
        public async Task<Session> GetSession(ILogonService logonService, DeviceDataContract device)
        {
            _logger?.LogEnter(() => $"GetSession: ddc:{device}");
            if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
            {                
                _logger?.LogExit("Error Invalid logon credentials");
                return null;
            }

            try
            {
                if (device == null)
                {
                    return null;
                }

                var deviceUuid = device.Uuid.Replace("urn:", "").Replace("uuid:", "");

                var sr = await _sessionsSwaggerClient.GetSessionByUuidUsingGETAsync(deviceUuid, $"Bearer {logonService.AccessCode}");
                if (sr.StatusCode == (int)HttpStatusCode.OK)
                {
                    return sr.Result;
                }
                return null;
            }
            catch (Exception e)
            {
                _logger?.LogException($"GetSession", e);
                if (e is ApiException || e is TaskCanceledException)
                {
                    throw;
                }
                return null;
            }
            finally
            {
                _logger?.LogExit("Exit GetSession");
            }
        }

        /// <summary>
        /// Asks the service whether a session could be created for this device. On status 200 it
        /// returns the locally constructed session, not a server result, so any server-assigned
        /// fields or links are absent.
        /// </summary>
        public async Task<Session> EvaluateSessionSupport(ILogonService logonService, DeviceDataContract currentDevice, IDeviceManager deviceManager)
        {
            _logger?.LogEnter("Enter EvaluateSessionSupport");
            if (logonService == null || string.IsNullOrEmpty(logonService.AccessCode))
            {
                _logger?.LogExit("error Invalid logon credentials");
                return null;
            }

            var session = await ConstructSession(logonService, currentDevice, deviceManager);
            try
            {
                var sr = await _sessionsSwaggerClient.EvaluateCreateSessionUsingPOSTAsync($"Bearer {logonService.AccessCode}", session);
                // Unlike the other swagger calls, a null response is tolerated here and yields
                // null.
                if (sr != null && sr.StatusCode == (int)HttpStatusCode.OK)
                {
                    return session;
                }
                return null;
            }
            catch (Exception e)
            {
                _logger?.LogException($"EvaluateSessionSupport", e);
                if (e is ApiException || e is TaskCanceledException)
                {
                    throw;
                }
                return null;
            }
            finally
            {
                _logger?.LogExit(" Exit EvaluateSessionSupport");
            }
        }

        /// <summary>
        /// A null device returns null without any remote call. Missing credentials are caught
        /// inside CreateSession, which also returns null.
        /// </summary>
        public async Task<Session> EnableSyncing(ILogonService logonService, DeviceDataContract currentDevice, IDeviceManager deviceManager)
        {
            _logger?.LogEnter("Enter EnableSyncing");
            Session session = null;
            if (currentDevice != null)
            {
                session = await CreateSession(logonService, _sessionsSwaggerClient, currentDevice, deviceManager);
            }
            _logger?.LogExit("Exit EnableSyncing");
            return session;
        }

        /// <summary>
        /// Returns false when the device is null, no session exists, or the delete does not
        /// succeed. API and cancellation errors from the lookup or delete propagate to the caller.
        /// </summary>
        public async Task<bool> DisableSyncing(ILogonService logonService, DeviceDataContract currentDevice)
        {
            _logger?.LogEnter("Enter DisableSyncing");
            bool success = false;
            if (currentDevice != null)
            {
                // The session must be fetched first because DeleteSession needs the server's
                // "removeSession" link.
                var session = await GetSession(logonService, currentDevice);
                if (session != null)
                {
                    success = await DeleteSession(logonService, session);
                }
                _logger?.LogExit("Exit DisableSyncing");
            }

            return success;
        }
    }
}
