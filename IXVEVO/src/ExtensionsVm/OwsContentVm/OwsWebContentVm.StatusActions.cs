using ActionCompletionCodes = IXVEVO.OwsCommunication.CompletionCodeEnum;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.OwsCommunication;
#if __IOS__ || __IPHONEOS__ || __ANDROID__
using IXVEVO.ExtensionsVm;
#endif

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : ExtensionViewModels.CommonUi.BindableBase
    {
        #region PerformGetOobeStatus
        private async Task<CompletionCodeEnum> PerformGetOobeStatusWithTimeout(string sessionUri, OwsAction owsAction, string onChange, CancellationToken ct)
        {
            _logger?.LogEnter("", false);
            var result = CompletionCodeEnum.InvalidParameter;
            if (!string.IsNullOrWhiteSpace(onChange))
            {
                var retries = 10;
                var succeeded = false;
                var done = false;
                var retry = false;
                string oobeStatusString = null;
                StringResponseResult oobeStatusResult = null;

                #region wherethefun
                while (!done && !IsFlowCancelled && !ct.IsCancellationRequested)
                {
                    oobeStatusString = await _deviceManager.DeviceOperationService.GetOobeStatusAsText(CurrentDevice as DeviceDataContract, _valve, (stringResponseResult) => { oobeStatusResult = stringResponseResult; });
                    if (!string.IsNullOrWhiteSpace(oobeStatusString))
                    {
                        succeeded = true;
                    }
                    else
                    {
                        succeeded = false;
                        if (--retries > 0)
                        {
                            retry = true;
                            await Task.Delay(100);
                        }
                        else
                        {
                            retry = false;
                        }
                    }
                    if (succeeded)
                    {
                        if (onChange.ToLower() == "true")
                        {
                            if (!string.IsNullOrWhiteSpace(_lastOobeStatusAsText) && _lastOobeStatusAsText != oobeStatusString)
                            {
                                _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetOobeStatus succeeded and is different, so done", true);
                                _lastOobeStatusAsText = oobeStatusString;
                                _sessionData.device.oobeStatus = global::IXVEVO.ExtensionsVm.Conventions.Converters.ToBase64String(oobeStatusString);
                                result = CompletionCodeEnum.Success;
                                done = true;
                            }
                            else
                            {
                                _logger?.LogInfo(LogLevel.Info, "---PerformGetOobeStatusWithTimeout succeeded but is same ", false);
                                done = false;
                                if (_noRemainingActions) { done = true; } // all pending actions are required to be finished
                                if (string.IsNullOrWhiteSpace(_lastOobeStatusAsText))
                                {
                                    _logger?.LogError("---PerformGetOobeStatusWithTimeout succeeded but _lastOobeStatusAsText was null ", false);
                                    _lastOobeStatusAsText = oobeStatusString;
                                }

                                if (!ExitOobeSetup && !_noRemainingActions)
                                {
                                    await AddCommandsToPendingActions(sessionUri); //getting on the device is expensive sometimes, so pile the requests up on the server instead
                                }

                                //delay so we can let the web server run through the loop and complete some pending actions before we poll the oobe again
                                await Task.Delay(1000);
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetOobeStatusWithTimeout succeeded and onChange is False, so done", true);
                            _lastOobeStatusAsText = oobeStatusString;
                            _sessionData.device.oobeStatus = global::IXVEVO.ExtensionsVm.Conventions.Converters.ToBase64String(oobeStatusString);
                            result = CompletionCodeEnum.Success;
                            done = true;
                        }
                    }
                    else if (retry)
                    {
                        _logger?.LogInfo(LogLevel.Info, "---PerformGetOobeStatusWithTimeout failed, retrying", false);
                        continue;
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetOobeStatusWithTimeout failed, so done", true);
                        if (_valve && oobeStatusResult != null && string.IsNullOrEmpty(oobeStatusResult.FilteredContent))
                        {
                            result = CompletionCodeEnum.DataValveFiltering;
                            await AddOwsEvent(oobeStatusResult, "GET", Ows.OwsEventProtocol.UIForNonData, "oobeStatus");
                        }
                        else
                        {
                            result = CompletionCodeEnum.LostCommunication;
                        }
                        done = true;
                    }
                }
                #endregion

                if (ct.IsCancellationRequested)
                {
                    _logger?.LogInfo(LogLevel.Info, "---PerformGetOobeStatusWithTimeout Timed Out", false);
                    ct.ThrowIfCancellationRequested();
                }
            }

            _logger?.LogExit(() => $"---PerformGetOobeStatusWithTimeout returns {result}", false);
            return result;
        }
        #endregion PerformGetOobeStatus

        #region PerformConfigAutoFwUpdate
        private async Task PerformConfigAutoFwUpdate(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformConfigAutoFwUpdate", false);

            var autoCheckUpdates = string.Empty;
            var autoCheckSetting = EnableDisableEnum.Disable;
            var autoUpdateSetting = EnableDisableEnum.Disable;

            // retr parameters expected
            if (owsAction.Params.ContainsKey("option"))
            {
                autoCheckUpdates = owsAction.Params["option"]?.ToString();
            }

            if (autoCheckUpdates != null && string.Equals(autoCheckUpdates, "notify", StringComparison.OrdinalIgnoreCase))
            {
                autoCheckSetting = EnableDisableEnum.Enable;
                autoUpdateSetting = EnableDisableEnum.Disable;
            }
            else if (autoCheckUpdates != null && string.Equals(autoCheckUpdates, "yes", StringComparison.OrdinalIgnoreCase))
            {
                autoCheckSetting = EnableDisableEnum.Enable;
                autoUpdateSetting = EnableDisableEnum.Enable;
            }
            else
            {
                autoCheckSetting = EnableDisableEnum.Disable;
                autoUpdateSetting = EnableDisableEnum.Disable;
            }

            _logger?.LogInfo(LogLevel.Info, $"---PerformConfigAutoFwUpdate call SetFWUpdateAutoCheckAndAutoUpdate", false);

            var performCall = false;
            if (_sessionData.nonData.autoFWUpdateCheck != "enabled")
            {
                performCall = true;
            }
            if (!string.IsNullOrWhiteSpace(owsAction.resultUrl))
            {
                performCall = true;
            }
            if (performCall)
            {
                IXVEVO.OwsCommunication.CompletionCodeEnum result;
                try
                {
                    if (await _deviceManager.DeviceOperationService.SetFWUpdateAutoCheckAndAutoUpdate(CurrentDevice as DeviceDataContract, autoCheckSetting, autoUpdateSetting, null))
                    {
                        result = IXVEVO.OwsCommunication.CompletionCodeEnum.Success;
                    }
                    else
                    {
                        result = IXVEVO.OwsCommunication.CompletionCodeEnum.LostCommunication;
                    }
                }
                catch (OperationCanceledException ce)
                {
                    _logger?.LogException(nameof(PerformConfigAutoFwUpdate), ce, false);
                    result = IXVEVO.OwsCommunication.CompletionCodeEnum.UserCancelled;
                }

                // if the action has a resultUrl, notify completion
                if (!string.IsNullOrWhiteSpace(owsAction.resultUrl))
                {
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformConfigAutoFwUpdate call SetActionCompletion {result}", false);
                    if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
                    {
                        _actionCommands.AddNotComplete(owsAction, result);
                    }
                }
                if (result == IXVEVO.OwsCommunication.CompletionCodeEnum.UserCancelled)
                {
                    throw new OperationCanceledException("User cancelled");
                }
            }
            else
            {
                _logger?.LogInfo(LogLevel.Info, () => "okToContinue is false autoFWUpdateCheck:" + _sessionData.nonData.autoFWUpdateCheck, true);
            }
            _logger?.LogExit("---PerformConfigAutoFwUpdate", false);
        }
        #endregion PerformConfigAutoFwUpdate

        #region PerformSetInkSubscriptionDeclare
        private async Task PerformSetInkSubscriptionDeclare(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformSetInkSubscriptionDeclare", false);
            var result = ActionCompletionCodes.InvalidParameter;
            var declareVal = string.Empty;
            var instantInkOfferStatus = InstantInkOfferStatusEnum.NotSet;
            if (owsAction.Params.ContainsKey("declare"))
            {
                declareVal = owsAction.Params["declare"]?.ToString();
            }
            _logger?.LogInfo(LogLevel.Info, () => "---PerformSetupCommand SetInkSubscriptionDeclare param = " + declareVal, false);
            if (declareVal != null)
            {
                if (string.Equals(declareVal, "declaredtoenroll", StringComparison.OrdinalIgnoreCase))
                {
                    instantInkOfferStatus = InstantInkOfferStatusEnum.Accepted;
                }
                else if (string.Equals(declareVal, "declaredtooptout", StringComparison.OrdinalIgnoreCase))
                {
                    instantInkOfferStatus = InstantInkOfferStatusEnum.Declined;
                }
                else if (string.Equals(declareVal, "overridden", StringComparison.OrdinalIgnoreCase))
                {
                    instantInkOfferStatus = InstantInkOfferStatusEnum.Override;
                }
            }

            try
            {
                var retries = 5;
                var succeeded = false;
                while (!succeeded && --retries >= 0 && !IsFlowCancelled)
                {
                    if (await _deviceManager.DeviceOperationService.SetConsumerSubscriptionDeclaration(CurrentDevice as DeviceDataContract, instantInkOfferStatus))
                    {
                        result = IXVEVO.OwsCommunication.CompletionCodeEnum.Success;
                        succeeded = true;
                    }
                }

                // Failed
                if (!succeeded)
                {
                    result = IXVEVO.OwsCommunication.CompletionCodeEnum.LostCommunication;
                }
            }
            catch (OperationCanceledException ce)
            {
                _logger?.LogException(nameof(PerformSetInkSubscriptionDeclare), ce, false);
                result = CompletionCodeEnum.UserCancelled;
            }

            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformSetInkSubscriptionDeclare", false);
        }
        #endregion PerformSetInkSubscriptionDeclare

        #region PerformGetProductStatus
        private async Task PerformGetProductStatus(string sessionUri, OwsAction owsAction, CancellationTokenSource dequeueCts)
        {
            _logger?.LogEnter("---PerformGetProductStatus", false);

            var result = CompletionCodeEnum.InvalidParameter;
            // retr parameters expected
            string onChange = string.Empty;

            var performingGetProductStatus = true;
            if (owsAction.Params.ContainsKey("onChange"))
            {
                onChange = owsAction.Params["onChange"]?.ToString();
            }

            _logger?.LogInfo(LogLevel.Info, () => "---PerformGetProductStatus param = " + onChange, false);

            var suggestedTimeout = -1;
            if (owsAction.Params.ContainsKey("timeout"))
            {
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }
            _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus param = {suggestedTimeout}", false);

            //setup to not get actions while waiting if we are doing an onChange period
            if (onChange.ToLower() == "true")
            {
                if (_getActionsTimer == null)
                {
                    _getActionsTimer = new Timer(_timerDelegate, null, 30000, 30000);
                    _timerCount     = 1;
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus _getActionsTimer start _timerCount = {_timerCount}", false);
                }
                else
                {
                    _timerCount++;
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus _getActionsTimer incremented _timerCount = {_timerCount}", false);
                }
            }

            bool didTaskRunInTime = true;
            var cts = new CancellationTokenSource(suggestedTimeout < 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(suggestedTimeout));

            var newCt = CancellationTokenSource.CreateLinkedTokenSource(dequeueCts.Token, cts.Token);

            try
            {
                // Perform a synchronous GET status
                result = await PerformGetProductStatusWithTimeout(sessionUri, owsAction, onChange, newCt.Token);
            }
            catch (OperationCanceledException ce)
            {
                didTaskRunInTime = false;
                _logger?.LogException("---PerformGetProductStatus OperationCanceledException:", ce, false);
                if (cts.Token.IsCancellationRequested)
                {
                    result = CompletionCodeEnum.TimedOut;
                }
                if (dequeueCts.Token.IsCancellationRequested)
                {
                    result = CompletionCodeEnum.CommandDequeued;
                }
            }
            finally
            {
                cts.Dispose();
                dequeueCts.Dispose();
            }

            _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus returned before {result}", false);
            if (result == IXVEVO.OwsCommunication.CompletionCodeEnum.TimedOut)
            {
                result = IXVEVO.OwsCommunication.CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;
                didTaskRunInTime = false;
            }
            if (result == IXVEVO.OwsCommunication.CompletionCodeEnum.InvalidParameter)
            {
                result = IXVEVO.OwsCommunication.CompletionCodeEnum.LostCommunication;
            }

            _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus returned final {result}, didTaskRunInTime:{didTaskRunInTime}", false);

            if (onChange.ToLower() == "true")
            {
                _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus _getActionsTimer _timerCount = {_timerCount}", false);
                if (_getActionsTimer != null && _timerCount <= 1)
                {
                    _timerCount = 0;
                    _getActionsTimer.Dispose();
                    _getActionsTimer = null;
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus _getActionsTimer disposed _timerCount = {_timerCount}", false);
                }
                else
                {
                    _timerCount--;
                    _logger?.LogInfo(LogLevel.Info, () => $"---PerformGetProductStatus _getActionsTimer decremented _timerCount = {_timerCount}", false);
                }
            }

            if (result == CompletionCodeEnum.CommandDequeued)
            {
                performingGetProductStatus = true;
                _actionCommands.UpdateCurrentStatus(owsAction, TaskStatusEnum.completed);
                _logger?.LogInfo(LogLevel.Minimal, $"---PerformGetOobeStatus command dequeued (marking as completed) not sending SetActionCompletion", false);
            }
            else
            {
                //For DataValve, add events to the first finalize of the session, normally this one

                if (EventsInSessionCreation.Count>0)
                {
                    _logger?.LogInfo(LogLevel.Minimal, () => $"---PerformGetProductStatus errors sent in OwsEvents: #{EventsInSessionCreation.Count()}", false);
                    performingGetProductStatus = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, EventsInSessionCreation.ToArray<Ows.OwsEvent>());
                    if (performingGetProductStatus)
                    {
                        EventsInSessionCreation.Clear();
                    }
                }
                else
                {
                    performingGetProductStatus = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
                }                
            }
            if ( !performingGetProductStatus ) 
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            
            _logger?.LogExit("---PerformGetProductStatus", false);
        }

        private async Task<CompletionCodeEnum> PerformGetProductStatusWithTimeout(string sessionUri, OwsAction owsAction, string onChange, CancellationToken ct)
        {
            var result = CompletionCodeEnum.InvalidParameter;
            if (!string.IsNullOrWhiteSpace(onChange))
            {
                var retries = 5;
                var succeeded = false;
                var done = false;
                var retry = false;
                string productStatusDynAsText = null;
                StringResponseResult statusDynResult = null;
                #region wherethefunc
                while (!done && !IsFlowCancelled && !ct.IsCancellationRequested)
                {
                    productStatusDynAsText = await _deviceManager.DeviceOperationService.GetProductStatusDynAsText(CurrentDevice as DeviceDataContract,_valve,(stringResponseResult) =>
                    { statusDynResult = stringResponseResult; });
                    if (!string.IsNullOrWhiteSpace(productStatusDynAsText))
                    {
                        succeeded = true;
                    }
                    else
                    {
                        succeeded = false;
                        if (--retries > 0)
                        {
                            retry = true;
                            await Task.Delay(100);
                        }
                        else
                        {
                            retry = false;
                        }
                    }
                    if (succeeded)
                    {
                        if (onChange != null && string.Equals(onChange, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrWhiteSpace(_lastProductStatusAsText) && _lastProductStatusAsText != productStatusDynAsText)
                            {
                                _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetProductStatusWithTimeout succeeded and is different, so done ", false);
                                _lastProductStatusAsText = productStatusDynAsText;
                                _sessionData.device.productStatus = global::IXVEVO.ExtensionsVm.Conventions.Converters.ToBase64String(productStatusDynAsText);
                                result = IXVEVO.OwsCommunication.CompletionCodeEnum.Success;
                                done = true;
                            }
                            else
                            {
                                _logger?.LogInfo(LogLevel.Info, "---PerformGetProductStatusWithTimeout succeeded but is same, so not done ", false);
                                done = false;
                                if (_noRemainingActions) { done = true; } // all pending actions are required to be finished
                                if (string.IsNullOrWhiteSpace(_lastProductStatusAsText))
                                {
                                    _logger?.LogError("---PerformGetProductStatusWithTimeout succeeded but is _lastProductStatusAsText was null ", false);
                                    _lastProductStatusAsText = productStatusDynAsText;
                                }

                                if (!ExitOobeSetup && !_noRemainingActions)
                                {
                                    await AddCommandsToPendingActions(sessionUri); //getting on the device is expensive sometimes, so pile the requests up on the server instead
                                }

                                //delay so we can let the web server run through the loop and complete some pending actions before we poll the productstatus/dyn again
                                await Task.Delay(1000);
                            }
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetProductStatusWithTimeout succeeded and onChange is false, so done ", false);
                            _lastProductStatusAsText = productStatusDynAsText;
                            _sessionData.device.productStatus = global::IXVEVO.ExtensionsVm.Conventions.Converters.ToBase64String(productStatusDynAsText);
                            result = IXVEVO.OwsCommunication.CompletionCodeEnum.Success;
                            done = true;
                        }
                    }
                    else if (retry)
                    {
                        _logger?.LogInfo(LogLevel.Info, "---PerformGetProductStatusWithTimeout failed, retrying", false);
                        continue;
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Info, "---StartOwsLoop PerformGetProductStatusWithTimeout failed, so done", false);

                        if (_valve && statusDynResult != null && string.IsNullOrEmpty(statusDynResult.FilteredContent))
                        {
                            result = CompletionCodeEnum.DataValveFiltering;
                            await AddOwsEvent(statusDynResult, "GET", Ows.OwsEventProtocol.UIForNonData, "productStatus");
                        }
                        else
                        {
                            result = CompletionCodeEnum.LostCommunication;
                        }
                        done = true;
                    }
                }
                #endregion wherethefunc
                if (ct.IsCancellationRequested)
                {
                    _logger?.LogInfo(LogLevel.Info, "---PerformGetProductStatusWithTimeout Timed Out", false);
                    ct.ThrowIfCancellationRequested();
                }
            }

            _logger?.LogExit(() => $"---PerformGetProductStatusWithTimeout returns {result}", false);

            return result;
        }
        #endregion PerformGetProductStatus

        #region PerformGetClaimPostcard
        private async Task PerformGetClaimPostcard(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformGetClaimPostcard", false);

            var retries = 2;
            var succeeded = false;
            while (!succeeded && --retries >= 0 && !IsFlowCancelled)
            {
                succeeded = await GetPostcard(_sessionData.device);
                if (!succeeded)
                {
                    await Task.Delay(100);
                }
            }
            var result = CompletionCodeEnum.InvalidParameter;
            if (succeeded)
            {
                result = IXVEVO.OwsCommunication.CompletionCodeEnum.Success;
            }
            else
            {
                result = IXVEVO.OwsCommunication.CompletionCodeEnum.LostCommunication;
            }

            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }
            _logger?.LogExit("---PerformGetClaimPostcard", false);
        }
#endregion PerformGetClaimPostcard
    }
}
