/*
 * Rediscovers the current device by UUID with retries, sends one HTTP request to a device while
 * its authentication handling is switched off, finishes a sign-in by switching organisation when
 * needed, and records data valve errors as events. Discovery reads and refreshes CurrentDevice.
 * Sign-in writes _result, _setStatusCode, _loggedInUserId and the session token data, then passes
 * those fields on to PostSigninHP. Event recording appends to EventsInSessionCreation and sets
 * _isDataValveError for later checks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Ows;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Auth;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.OwsCommunication;
using System.Net;
using System.Runtime.CompilerServices;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : IXVEVO.ExtensionViewModels.CommonUi.BindableBase
    {
        private async Task<CompletionCodeEnum> PerformDiscoverPrinterWithTimeout(IDeviceDiscoveryService deviceProviderHandler, int suggestedTimeout, CancellationToken cts)
        {
            _logger.LogEnter(() => "PerformDiscoverPrinterWithTimeout oldIP:" + CurrentDevice?.IpAddress);
            var result = CompletionCodeEnum.InvalidParameter;
            // The retry count defaults to 30 and grows only for timeouts above 300, with a floor
            // of 30. For example, 600 gives 600/12+5 = 55, 360 gives 35, and 301 gives 25+5 = 30.
            int retries = 30;
            if (suggestedTimeout > 300)
            {
                retries = (suggestedTimeout / 12) + 5;
                if (retries <= 30)
                {
                    retries = 30;
                }
            }
            bool succeeded = false;
            bool done = false;
            bool retry = false;
            DiscoveredDevice foundDevice = null;
            // If the flow or the token is already cancelled before the first pass, the method
            // returns InvalidParameter, its starting value.
            while (!done && !IsFlowCancelled && !cts.IsCancellationRequested)
            {
                _logger.LogInfo(LogLevel.Trace, () => $"PerformDiscoverPrinterWithTimeout while loop retries:{retries}");
                string oldIP = CurrentDevice?.IpAddress;
                string Address = "";
                // A missing or disconnected device ends the loop at once and keeps the current
                // result. That is InvalidParameter on the first pass, or TimedOut if an earlier
                // pass reached the not-completed branch.
                if (CurrentDevice != null && CurrentDevice?.IsNetworkConnected == true)
                {
                    Address = CurrentDevice?.IpAddress;
                    bool statusSuccess = false;
                    var op = deviceProviderHandler.SearchByUuid(CurrentDevice.Uuid);
                    try
                    {
                        // The search is awaited under the token, so a cancellation arrives here as
                        // OperationCanceledException. A search that finds the device offline
                        // counts as a failed attempt, not an error.
                        foundDevice = await WithCancellation(op, cts);
                        statusSuccess = foundDevice != null && foundDevice.IsOnline;
                    }
                    catch(OperationCanceledException canc)
                    {
                        // When cancelled while the search is still running, this waits for the
                        // search to end and then marks the loop done with TimedOut. The search
                        // then counts as completed, so the block below runs it as a failed
                        // attempt, but done stays set and the loop exits.
                        if (!op.IsCompleted)
                        {
                            await op.ContinueWith(t =>
                            {
                                succeeded = false;
                                done = true;
                                result = CompletionCodeEnum.TimedOut;
                                _logger.LogInfo(LogLevel.Trace, () => "PerformDiscoverPrinterWithTimeout timeout op canceled ");
                                return;
                            });
                        }
                    }
                    // Reaching the else branch sets TimedOut without setting done. The loop keeps
                    // going until a later pass finishes, or the flow or token is cancelled.
                    if (op.IsCompleted)
                    {
                        if (statusSuccess)
                        {
                            _logger.LogInfo(LogLevel.Trace, () => $"foundDevice = {foundDevice}");
                            if (foundDevice != null)
                            {
                                if (foundDevice?.Network.IpAddress != null &&
                                    foundDevice?.Network.IpAddress.StartsWith("169.254.") == false &&
                                    foundDevice?.Network.IpAddress.Equals(Address) == false)
                                {
                                    Address = foundDevice?.Network.IpAddress;
                                    _logger.LogInfo(LogLevel.Trace, () => "Selected device " + CurrentDevice?.DisplayName + ": IP changed from " + oldIP + " to " + Address);
                                }
                            }
                            if (foundDevice.IsOnline == true)
                            {
                                succeeded = true;
                            }
                        }
                        // A non-blank address is required, and the found device must also pass a
                        // network check. Only then is CurrentDevice's discovery data overwritten
                        // from it.
                        if (succeeded && !string.IsNullOrWhiteSpace(Address))
                        {
                            succeeded = await _owsLib.ConnectionHelper.VerifyNetworkConnection(foundDevice);
                            _logger.LogInfo(LogLevel.Trace, () => $"VerifyNetworkConnection succeeded:{succeeded}");
                            if (succeeded)
                            {
                                CurrentDevice.Discovery.InitializeFrom(foundDevice, true);
                            }
                        }
                        else
                        {
                            succeeded = false;
                        }
                        if (!succeeded)
                        {
                            _logger.LogInfo(LogLevel.Trace, () => $"PerformDiscoverPrinterWithTimeout !succeeded retries:{retries}");
                            // The pre-decrement makes the count the number of attempts. With 30,
                            // there are up to 30 searches and 29 two-second waits between them.
                            if (--retries > 0)
                            {
                                retry = true;
                                await Task.Delay(2000); // adding wait to increase change of getting a mass scan
                            }
                            else
                            {
                                retry = false;
                            }
                        }
                        if (succeeded)
                        {
                            _logger?.LogInfo(LogLevel.Trace, " PerformDiscoverPrinterWithTimeout succeeded ");
                            result = CompletionCodeEnum.Success;
                            done = true;
                        }
                        else if (retry)
                        {
                            _logger?.LogInfo(LogLevel.Trace, " PerformDiscoverPrinterWithTimeout failed, retrying");
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Trace, " PerformDiscoverPrinterWithTimeout failed, so done");
                            result = CompletionCodeEnum.TimedOut;
                            done = true;
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Trace, $" PerformDiscoverPrinterWithTimeout op is not completed {op.Status}");
                        result = CompletionCodeEnum.TimedOut;
                    }
                }
                else
                {
                    done = true;
                }
            }
            _logger?.LogExit(() => $"---PerformDiscoverPrinterWithTimeout returns {result}");
            return result;
        }

        private async Task<bool> ExecuteHttpRequest(SmartAppDeviceDataContract device, string method, string path, string payload, double timeout, Action<StringResponseResult> setResp, Action<string> setError)
        {
            Logger?.LogEnter(() => "req:" + method + " " + path + " payload:" + payload);
            // A null path fails before any device check, and only this case and the offline case
            // report a named error before any request.
            if (path == null)
            {
                setError?.Invoke("ExecuteHttpRequest_InvalidArgument");
                Logger?.LogExit("error :ExecuteHttpRequest InvalidArgument");
                return false;
            }
            // Zero or negative timeouts fall back to 60 seconds and are passed on as
            // TimeoutOverride.
            if (timeout <= 0)
            {
                timeout = 60;
            }
            bool success = false;
            if (device != null)
            {
                try
                {
                    // An offline device reports DeviceOffline and returns false, so the
                    // authentication toggle below is never touched.
                    if (!await ConnectionHelper.VerifyDeviceConnection(device.Discovery))
                    {
                        setError?.Invoke("ExecuteHttpRequest_DeviceOffline");
                        Logger?.LogExit("error :ExecuteHttpRequest DeviceOffline");
                        return false;
                    }
                    // Authentication handling is off only for this request; the finally block
                    // turns it back on whether the request succeeds, throws or is cancelled.
                    _deviceManager.DeviceOperationService.EnableAuthenticationHandling(device, false);
                    await _deviceManager.DeviceOperationService.ExecuteHttpRequestWithStringResult(
                        device,
                        method,
                        path,
                        string.Empty,
                        payload.ToString(),
                        true,
                        (resp) =>
                        {
                            // A cancellation reports Cancelled before rethrowing. Any other error
                            // is rethrown without a message, and if it escapes the awaited call
                            // the catch logs it and false is returned.
                            if (resp.LastError != null)
                            {
                                if (resp.LastError.GetType() == typeof(System.OperationCanceledException))
                                {
                                    setError?.Invoke("ExecuteHttpRequest_Cancelled");
                                    Logger?.LogExit("error :ExecuteHttpRequest Cancelled");
                                }
                                throw resp.LastError;
                            }
                            else if (resp.StatusCode == 0)
                            {
                                setError?.Invoke("ExecuteHttpRequest_RequestTimedOut");
                                return;
                            }
                            else
                            {
                                // Any non-zero status, including error codes, counts as success
                                // here; the caller must check the code in the handed-over
                                // response.
                                setResp?.Invoke(resp);
                                Logger?.LogExit(() => "success :data:" + resp.FilteredContent);
                                success = true;
                                return;
                            }
                        },
                        new DeviceOperationOptions
                        {
                            TimeoutOverride = TimeSpan.FromSeconds(timeout),
                            Valve = _valve
                        });
                }
                catch (Exception ex)
                {
                    Logger?.LogException("", ex);
                }
                finally
                {
                    _deviceManager.DeviceOperationService.EnableAuthenticationHandling(device, true);
                }
            }
            // A null device returns false without calling setError.
            return success;
        }

        private async Task FinishSigninHp(UserOrg userOrg, bool fromUserSession)
        {
            string tokenTenantId;
            int statusCode = -1;
            bool userRemovedFromOrg = false;
            bool result = false;
            if (userOrg != null)
            {
                {
                    // The org switch is skipped when the token's tenant claim already equals the
                    // chosen org, and that case is treated as HTTP 200.
                    tokenTenantId = LogonServiceActive.Instance.GetAccessTokenClaim("tenant_id");
                    _logger?.LogInfo(LogLevel.Debug, () => $"ten:{tokenTenantId}");
                    if (tokenTenantId != userOrg.OrgId)
                    {
                        // UserOrgs is set up lazily on first use with the logon service, developer
                        // settings and logger.
                        if (!UserOrgs.Initialized)
                        {
                            UserOrgs.Initialize(_logonService, _developerSettings, _logger);
                        }
                        // The callbacks capture the switch's HTTP status and whether the user was
                        // removed from the org; both stay at -1 and false if never called.
                        result = await UserOrgs.Instance.SwitchOrgs(userOrg, (sc) => statusCode = sc, (rf) => userRemovedFromOrg = rf);
                        _logger?.LogInfo(LogLevel.Trace, () => $"RefreshTokenWithTenancy tenantId:{userOrg.OrgId} statusCode:{statusCode} userRemovedFromOrg:{userRemovedFromOrg} result:{result}");
                    }
                    else
                    {
                        statusCode = (int)System.Net.HttpStatusCode.OK;
                        result = true;
                    }
                }
                // The status is stored even on failure so PostSigninHP can report it.
                _setStatusCode = statusCode;
                if (result)
                {
                    _result = CompletionCodeEnum.Success;
                    _loggedInUserId = LogonServiceActive.Instance.UserId;
                    // The parameter chooses which session object receives the new access and id
                    // tokens.
                    if (fromUserSession)
                    {
                        _userSessionData.user.authz_access_token = _logonService.AccessCode;
                        _userSessionData.user.hpid_id_token = _logonService.IdToken;
                    }
                    else
                    {
                        _sessionData.user.authz_access_token = _logonService.AccessCode;
                        _sessionData.user.hpid_id_token = _logonService.IdToken;
                    }
                }
                else
                {
                    _result = CompletionCodeEnum.CommandFailedUnknownFailure;
                }
            }
            // This runs even with a null userOrg, passing the fields as they are, which may hold
            // values from an earlier sign-in. It passes the _fromUserSession field, not the
            // fromUserSession parameter.
            await PostSigninHP(_owsAction, false, _fromUserSession, _result, _oobeShowPage, _setStatusCode, _loggedInUserId);
        }

        private async Task AddOwsEvent(StringResponseResult result, string method, OwsEventProtocol protocol, string desc)
        {
            _logger?.LogEnter();
            // The work runs on the thread pool and is awaited, so the method returns only after
            // the event is added or skipped.
            await Task.Run(async () =>
            {
                // The flag is reset on every call, so it reflects only the latest response passed
                // in.
                _isDataValveError = false;
                JObject details = null;
                string dvErrCtx = null;
                // A null result or a status code of 0 creates no event.
                if (result != null && result.StatusCode != 0)
                {
                    if (result.AdditionalData != null && result.AdditionalData.ContainsKey("ErrorDataValve"))
                    {
                        result.AdditionalData.TryGetValue("ErrorDataValve", out dvErrCtx);
                        // The error context must be a JSON object string; anything else makes
                        // JObject.Parse throw, and the await rethrows it to the caller before the
                        // flag is set.
                        details = JObject.Parse(dvErrCtx);
                        _isDataValveError = true;
                        _logger?.LogError(() => $"Found ErrorDataValve in {result.Request}", true);
                        OwsEvent ev = new OwsEvent
                        {
                            Method = method,
                            Path = result.Request,
                            Protocol = protocol,
                            ResponseCode = result.StatusCode,
                            ResponseHeaders = result.Headers,
                            Description = desc,
                            ResponsePayload = result.Content,
                            Details = details
                        };
                        // Events build up for the session; only responses carrying the
                        // ErrorDataValve entry are added.
                        EventsInSessionCreation.Add(ev);
                    }
                    else
                    {
                        _logger.LogInfo(LogLevel.Trace, () => $"AdditionalData:{result.AdditionalData}, not creating OwsEvent", true);
                    }
                }
                else
                {
                    _logger.LogInfo(LogLevel.Trace, () => $"StatusCode:{result?.StatusCode}, not creating OwsEvent", true);
                }
            });
            _logger?.LogExit();
        }
    }
}
