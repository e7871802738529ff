/*
 * Dispatches OWS actions to per-command handlers and reports each outcome back through
 * _owsLib.SetActionCompletion, recording the action with _actionCommands.AddNotComplete when
 * reporting fails. PerformTasksInParallel is the central router: it honours flow cancellation,
 * marks the action as performing along with a CancellationTokenSource that the action queue can
 * cancel, and then awaits the matching Perform method. Web-frame commands go through
 * PerformSetupCommand, which changes bound UI properties on the UI thread via AsyncUiContext.
 * After StopWebFrame the router waits up to a minute for the other queued tasks to settle, or else
 * arms a 40-second stop timer. PerformGetOobeStatus runs the status query under a combined dequeue
 * and timeout token, and shares one 30-second timer among concurrent onChange requests through
 * _timerCount.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.ValueStore;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using Newtonsoft.Json;
using Pdsmq;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Handles the two web-frame commands and returns true for any call that was not cancelled,
        /// even when reporting the completion failed. A failed report is instead recorded through
        /// _actionCommands.AddNotComplete.
        /// </summary>
        private async Task<bool> PerformSetupCommand(OwsAction owsAction, bool isUserSession = false)
        {
            _logger?.LogEnter(()=>$"---StartOwsLoop::PerformSetupCommand Thr:{Environment.CurrentManagedThreadId} {owsAction.command}");
            var result = CompletionCodeEnum.Success;
            var bActionSuccess = false;
            // On cancellation it sets the state and returns false without reporting a completion
            // or adding the action as not complete.
            if (IsFlowCancelled)
            {
                _logger?.LogInfo("---PerformSetupCommand  FlowCancelled");
                CurrentState = OobeOwsState.Cancelled;
                result = CompletionCodeEnum.UserCancelled;
                return bActionSuccess;
            }

            // Only StartWebFrame and StopWebFrame are handled here; any other command leaves
            // bActionSuccess false and so is added as not complete.
            switch (owsAction.command)
            {
                case OwsSupportedActionsEnum.StartWebFrame:
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        // With no "url" parameter the frame is still shown below, keeping the
                        // current NavigateUri.
                        if (owsAction.Params.ContainsKey("url"))
                        {
                            var uri = owsAction.Params["url"]?.ToString();
                            // A repeated StartWebFrame for the same URL skips the cookie sync,
                            // timestamp and telemetry, but still re-shows the frame below.
                            if (NavigateUri != uri)
                            {
                                _logger?.LogInfo(()=>$" set navigateuri:{uri}");
                                //WORKAROUND: If the JWebview cookies are not in sync with .net cookies, reads are sometimes split across both and do not return the entire
                                //oobe sequence.  We workaround that by updating the cookies in JWeb with those in .net before starting the web frame.
                                Logger?.LogEnter("Start updating cookies");
                                // Awaited before NavigateUri is set, so the web view only
                                // navigates once its cookies have been updated from the .NET side.
                                await Utilities.UpdateCookiesWithWebView(uri, _appSettings, Logger, _hpSystemUtilities);
                                NavigateUri = uri;


                                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>
                                    ("PerformStartWebFrame", DateTime.Now.ToString("O")));

                                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen,
                                    null, "/", "PerformStartWebFrame");
                                ScreenDetails = "Gotham:OobeWebContent:PerformStartWebFrame";
                            }
                            else
                            {   //we have a found dup call,  do nothing .
                                _logger?.LogInfo("found dup call");
                            }
                        }
                        // These flags are set on every StartWebFrame, whether or not the URL
                        // changed: the waiting state is cleared and the web frame is made visible.
                        WaitingForData = false;
                        ShowWebFrame = true;
                        if (LoadJWeb) LoadJWeb = false;
                    });
                    // Completion is reported only after the UI-thread work has been awaited.
                    bActionSuccess = await _owsLib.SetActionCompletion(owsAction, CompletionCodeEnum.Success);
                    break;
                }
                // Hides the frame, records a timestamp and a screen event, and then may refresh
                // the firmware update state before reporting success.
                case OwsSupportedActionsEnum.StopWebFrame:
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ShowWebFrame = false;
                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>
                            ("PerformStopWebFrame", DateTime.Now.ToString("O")));

                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen,
                                    null, "/", "PerformStopWebFrame");
                        ScreenDetails = "Gotham:OobeWebContent:PerformStopWebFrame";
                    });
                    
                    // Update firmware update tile after user finishes firmware update (calibration / ES Install flow)
                    // Gen1 doesn't have progress so it's skipped
                    if (!IsUserSession && _gen2FirmwareUpdateInitSuccess )
                    {
                        await CheckFirmwareUpdateState();
                        
                    }
                    // Success is reported even if CheckFirmwareUpdateState did nothing; only a
                    // failed report makes bActionSuccess false.
                    bActionSuccess = await _owsLib.SetActionCompletion(owsAction, CompletionCodeEnum.Success);
                    break;
                }
            }
            //add not complete if SetActionCompletion failed
            if (!bActionSuccess)
            {
                // Re-queues the action as not complete with Success as its code, so the completion
                // report can be sent again later.
                _actionCommands.AddNotComplete(owsAction, CompletionCodeEnum.Success);
            }
            
            _logger?.LogExit(()=>$"---StartOwsLoop::PerformSetupCommand Thr:{Environment.CurrentManagedThreadId} returns {result}");
            // At this point result can only be Success, because the one branch that changes it
            // returns early.
            return result == CompletionCodeEnum.Success;
        }

        #region OWS APIs Task

        /// <summary>
        /// Runs one OWS action end to end: cancellation check, status update, dispatch, error
        /// reporting and, for StopWebFrame, waiting for the other queued tasks. bForce lets exit
        /// actions run even after the flow is cancelled.
        /// </summary>
        private async Task PerformTasksInParallel(string sessionUri, OwsAction owsAction, bool bForce = false)
        {
            _logger?.LogEnter(()=>$"---StartOwsLoop::PerformTasksInParallel {owsAction.command}");
            if (IsFlowCancelled)
            {
                // Without bForce, a cancelled flow answers the action with UserCancelled and
                // returns before any dispatch or queue waiting.
                if (bForce == false)
                {
                    _logger?.LogInfo("---PerformTasksInParallel  FlowCancelled");
                    await _owsLib.SetActionCompletion(owsAction, CompletionCodeEnum.UserCancelled);

                    CurrentState = OobeOwsState.Cancelled;

                    return;
                }
                else
                {
                    _logger?.LogInfo("PerformTasksInParallel  FlowCancelled but performing Exit Actions");
                }
            }
            // Captured before dispatch so the post-processing below still runs when the handler
            // throws.
            var isStopWebFrame = owsAction.command == OwsSupportedActionsEnum.StopWebFrame;
          
            try
            {
                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ScreenDetails = "Gotham:OobeWebContent:Start_Perform" + owsAction.command.ToString();
                        
                    });
                }

                // This source is handed to the action queue so it can cancel a running
                // GetOobeStatus or GetProductStatus; PerformGetOobeStatus disposes it when it
                // finishes.
                var dequeueCts = new CancellationTokenSource();
                // Marks the action as performing so queue bookkeeping such as LoopQueueTasks can
                // see it while the handler is awaited.
                _actionCommands.UpdateCurrentStatus(owsAction, TaskStatusEnum.performing, dequeueCts);

                // Each case awaits its handler, and the handler reports its own completion through
                // _owsLib.
                switch (owsAction.command)
                {
                    case OwsSupportedActionsEnum.ConfigAutoFWUpdate:
                    {
                        await PerformConfigAutoFwUpdate(owsAction);
                        break;
                    }
                    case OwsSupportedActionsEnum.SetInkSubscriptionDeclare:
                    {
                        await PerformSetInkSubscriptionDeclare(owsAction);
                        break;
                    }
                    case OwsSupportedActionsEnum.GetOobeStatus:
                        {
                            await PerformGetOobeStatus(sessionUri, owsAction, dequeueCts);
                            break;
                        }

                    case OwsSupportedActionsEnum.GetProductStatus:
                        {
                            await PerformGetProductStatus(sessionUri, owsAction, dequeueCts);
                            break;
                        }
                    case OwsSupportedActionsEnum.GetClaimPostcard:
                    {
                        await PerformGetClaimPostcard(owsAction);
                        break;
                    }
                    case OwsSupportedActionsEnum.GetInstantInkSuppliesInfo:
                        {
                            await PerformGetInstantInkSuppliesInfo(owsAction);
                            break;
                        }
                    case OwsSupportedActionsEnum.ConfigDeviceAnalytics:
                        {
                            await PerformConfigDeviceAnalytics(owsAction);
                            break;
                        }
                    // Both enable variants share one handler.
                    case OwsSupportedActionsEnum.EnableWebServices:
                    case OwsSupportedActionsEnum.RetryableEnableWebServices:
                        {
                            await PerformEnableWebServices(owsAction);
                            break;
                        }
                     case OwsSupportedActionsEnum.LaunchWebBrowser:
                        {
                            await PerformLaunchWebBrowser(owsAction);
                            break;
                        }
                    case OwsSupportedActionsEnum.GetProductConfigDyn:
                        {
                            await PerformGetProductConfigDyn(sessionUri, owsAction);
                            break;
                        }
                    case OwsSupportedActionsEnum.DiscoverPrinter:
                        {
                            await PerformDiscoverPrinter(sessionUri, owsAction);
                            break;
                        }

                    // Routes StopWebFrame through PerformSetupCommand; its boolean result is
                    // ignored here.
                    case OwsSupportedActionsEnum.StopWebFrame:
                        {
                            await PerformSetupCommand(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SetSetupOOBEStage:
                        {
                            await PerformSetSetupOOBEStage(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.CalibratePrinter:
                        {
                            await PerformCalibratePrinter(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SkipCalibration:
                        {
                            await PerformSkipCalibration(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SetOWSSetupCompletedFlag:
                    {
                        await PerformSetOWSSetupCompletedFlag(owsAction, false);
                        break;
                    }

                    case OwsSupportedActionsEnum.GetSupportedLocales:
                        {
                            await PerformGetSupportedLocales(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SetLocale:
                        {
                            await PerformSetLocale(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SignInHp:
                        {
                            await PerformSignInHp(owsAction,IsUserSession);
                            break;
                        }
                    case OwsSupportedActionsEnum.ForceSignInHp:
                        {
                            await PerformForceSignInHp(owsAction, IsUserSession);
                            break;
                        }

                    case OwsSupportedActionsEnum.LaunchAuthBrowser:
                        {
                            await PerformLaunchAuthBrowser(owsAction);
                            break;
                        }

                    case OwsSupportedActionsEnum.SetUserOnboardingCompleted:
                        {
                            await PerformSetUserOnboardingComplete(owsAction,IsUserSession);
                            break;
                        }

                    case OwsSupportedActionsEnum.TriggerFwUpdate:
                        {
                            await PerformTriggerFwUpdate(owsAction);
                            break;
                        }
                    case OwsSupportedActionsEnum.ExitPostFwUpdate:
                        {
                            await PerformExitPostFwUpdate(owsAction, false);
                            break;
                        }

                    case OwsSupportedActionsEnum.PerformPostOwsActivities:
                        {
                            await SavePostOwsActivities(owsAction, IsUserSession);
                            break;
                        }

                    // An unknown command is only logged: no completion is reported, and returning
                    // here also skips the end screen details and exit log.
                    default:
                        {
                            _logger?.LogError(()=>$"---PerformTasksInParallel not defined {owsAction.command}");
                            return;
                        }
                }
                _logger?.LogInfo(()=>$"---PerformTasksInParallel done {owsAction.command}");
                if (ShowScreenDetails)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        ScreenDetails = "Gotham:OobeWebContent:End_Perform" + owsAction.command.ToString();

                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception from a handler is answered with CommandFailedUnknownFailure, so
                // the caller is not left without a result for this action.
                _logger?.LogException(()=>$"---Exception in PerformTasksInParallel {owsAction.command}", ex);
                await _owsLib.SetActionCompletion(owsAction, CompletionCodeEnum.CommandFailedUnknownFailure);
            }

            // After StopWebFrame the method waits for the other in-flight tasks before deciding
            // whether to arm the stop timer.
            if (isStopWebFrame)
            {
                _logger.LogInfo(LogLevel.Debug, "---StartOwsLoop::we got StopWebFrame ");
                await AsyncUiContext.Default.ExecuteOnUiThread(() => { SpinnerText = string.Empty; });

                // The wait is bounded at 60 seconds: each pass that does not finish sleeps 1000 ms
                // and subtracts it, so the 60th unfinished pass sets breakLoop.
                var breakLoop = false;
                var stopTimeout = 60 * 1000;
                // The loop runs only while no new action is queued and tasks remain; a newly
                // queued action or an empty task list ends it with breakLoop still false.
                while (!breakLoop &&_actionCommands.Queue.IsEmpty && _actionCommands.QueueTasks != null && _actionCommands.QueueTasks.Count > 0)
                {
                    LoopQueueTasks();
                    UpdateCompletedThreadCount();

                    // The loop is done when the only task left is the one whose Id matches
                    // _saveStopId; the id is then reset to -1.
                    if (_actionCommands.QueueTasks.Count==1)
                    {
                        if (_actionCommands.QueueTasks[0].Id==_saveStopId)
                        {
                            breakLoop = true;
                            _saveStopId = -1;
                        }

                        _logger.LogInfo(LogLevel.Debug, ()=>$"---StartOwsLoop::breakLoop:{breakLoop} action:StopWebFrame");

                    }
                    else
                    {
                        _logger.LogInfo(LogLevel.Debug, ()=>$"---StartOwsLoop::QueueTasks.Count:{_actionCommands.QueueTasks.Count}");

                    }

                    if (!breakLoop)
                    {
                        // This delay runs after LoopQueueTasks has already waited synchronously
                        // for the other pending tasks.
                        await Task.Delay(1000);
                        stopTimeout -= 1000;
                        if (stopTimeout <= 0)
                        {
                            breakLoop = true;
                            _logger.LogInfo(LogLevel.Debug, "---StartOwsLoop::breakLoop 2 ");
                        }
                    }
                }
                // The timer is armed only when the loop ended without breaking, that is because an
                // action arrived or the task list emptied, and _noRemainingActions is not true; a
                // timeout or a found stop task skips it.
                if (breakLoop == false && _noRemainingActions != true)
                {
                    _logger.LogInfo(LogLevel.Debug, "---StartOwsLoop::so start _stopTimer 40s");
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        // Created on the UI thread; it fires _stoptimerDelegate after 40 s and
                        // then every 40 s, while WaitingForData shows the waiting state.
                        _stopTimer = new Timer(_stoptimerDelegate, null, 40 * 1000, 40 * 1000);
                        WaitingForData = true;
                    });
                }
            }

            _logger?.LogExit(()=>$"---StartOwsLoop::PerformTasksInParallel {owsAction.command}");
        }

        /// <summary>
        /// Blocks the calling thread until every queued task that is still running has finished,
        /// ignoring the one with Id _saveStopId. Faults are logged and swallowed.
        /// </summary>
        private void LoopQueueTasks()
        {
            if (_actionCommands?.QueueTasks != null)
            {
                // This query is deferred, so it is evaluated again by the logging lambda and by
                // Task.WhenAll, and may see different tasks each time.
                var pendingTasks = from t in _actionCommands.QueueTasks where !t.IsCanceled && !t.IsCompleted && !t.IsFaulted && t.Id != _saveStopId select t;
                // The message is built lazily, so the count and status listing run only when one
                // of these log levels is enabled.
                _logger?.LogInfo(LogLevel.Debug | LogLevel.Verbose | LogLevel.Trace, () =>
                {
                    var localRetValue = "";
                    if (pendingTasks != null)
                    {
                        var count = pendingTasks.Count();
                        if (count > 0)
                        {

                            var remainingTasks = string.Join(",", 
                                pendingTasks.Select(x => $"{x.Id}: {x.Status}"));

                            localRetValue = $"                                     -- tasks still queued count {count} {remainingTasks}";
                        }
                        else
                        {
                            localRetValue = "                                     -- no remaining tasks";
                        }
                    }

                    return localRetValue;
                });

                // With no pending tasks WhenAll completes at once and Wait returns immediately.
                var ownTasks = Task.WhenAll(pendingTasks);
                try
                {
                    ownTasks.Wait();
                }
                catch (AggregateException ex)
                {
                    // An AggregateException from faulted or cancelled tasks is logged and not
                    // rethrown, so the StopWebFrame loop carries on.
                    _logger?.LogException("---StartOwsLoop AggregateException in _noRemainingActions", ex);
                }
            }
        }

        /// <summary>
        /// Opens the given URL with _launcher and reports Success. A missing or blank url reports
        /// no completion at all.
        /// </summary>
        private async Task PerformLaunchWebBrowser(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformLaunchWebBrowser");
            var url = string.Empty;
            var width = string.Empty;
            var height = string.Empty;
            if (owsAction.Params.ContainsKey("url"))
            {
                url = owsAction.Params["url"]?.ToString();
            }
            // Width and height are read only for the log below; the launch uses just the URL.
            if (owsAction.Params.ContainsKey("width"))
            {
                width = owsAction.Params["width"]?.ToString();
            }
            if (owsAction.Params.ContainsKey("height"))
            {
                height = owsAction.Params["height"]?.ToString();
            }
            _logger?.LogInfo(()=>"---PerformLaunchWebBrowser param = " + url + ", " + width + ", " + height);
            if (string.IsNullOrWhiteSpace(url) == false)
            {
                _launcher.Launch(url);
                var result = CompletionCodeEnum.Success;
                await _owsLib.SetActionCompletion(owsAction, result);
            }
            _logger?.LogExit("---PerformLaunchWebBrowser");
        }

        /// <summary>
        /// Runs the status query, translates cancellation into a completion code, releases its
        /// share of the 30-second timer and reports the result, attaching any pending session
        /// events.
        /// </summary>
        private async Task PerformGetOobeStatus(string sessionUri, OwsAction owsAction, CancellationTokenSource dequeueCts)
        {
            _logger?.LogEnter("---PerformGetOobeStatus");

            // Stays InvalidParameter only if nothing assigns a result; it is mapped to
            // LostCommunication further down.
            var result = CompletionCodeEnum.InvalidParameter;

            var onChange = string.Empty;
            if (owsAction.Params.ContainsKey("onChange"))
            {
                onChange = owsAction.Params["onChange"]?.ToString();
            }
            _logger?.LogInfo(()=>"---PerformGetOobeStatus param = " + onChange);

            // -1 means no timeout; a "timeout" parameter is read as whole seconds.
            var suggestedTimeout = -1;
            if (owsAction.Params.ContainsKey("timeout"))
            {
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }

            _logger?.LogInfo(()=>$"---PerformGetOobeStatus param = {suggestedTimeout}");

            // onChange is compared case-insensitively, so "True" and "TRUE" also enable the shared
            // timer.
            if (onChange.ToLower() == "true")
            {
                // _timerCount acts as a reference count: the first onChange request creates the
                // 30-second periodic timer and later ones only increment the count.
                if (_getActionsTimer == null)
                {
                    _getActionsTimer = new Timer(_timerDelegate, null, 30 * 1000, 30 * 1000);
                    _timerCount = 1;
                    _logger?.LogInfo(()=>$"---PerformGetOobeStatus _getActionsTimer start _timerCount = {_timerCount}");
                }
                else
                {
                    _timerCount++;
                    _logger?.LogInfo(()=>$"---PerformGetOobeStatus _timerCount = {_timerCount}");
                }
            }

            var didTaskRunInTime = true;
            // For example, a timeout of 45 cancels this source after 45 s, while -1 never cancels
            // it.
            var suggestedTimeoutCts = new CancellationTokenSource(suggestedTimeout < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(suggestedTimeout));
            // The linked token fires when either the action queue dequeues the command or the
            // suggested timeout expires.
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(dequeueCts.Token, suggestedTimeoutCts.Token);

            try
            {
                result = await PerformGetOobeStatusWithTimeout(sessionUri, owsAction, onChange, linkedCts.Token);
            }
            catch (OperationCanceledException ex)
            {
                didTaskRunInTime = false;
                _logger?.LogException("---PerformGetOobeStatus OperationCanceledException:", ex);

                if (suggestedTimeoutCts.Token.IsCancellationRequested)
                {
                    result = CompletionCodeEnum.TimedOut;
                }
                // Checked after the timeout check, so if both sources fired, CommandDequeued wins
                // over TimedOut.
                if (dequeueCts.Token.IsCancellationRequested)
                {
                    result = CompletionCodeEnum.CommandDequeued;
                }
            }
            finally
            {
                // dequeueCts is disposed here, so it belongs to this method once passed in.
                suggestedTimeoutCts.Dispose();
                dequeueCts.Dispose();
            }

            _logger?.LogInfo(() => $"---PerformGetOobeStatus start returned {result}");

            // A timeout is never reported as TimedOut; it is replaced as the existing note
            // explains.
            if (result == CompletionCodeEnum.TimedOut)
            {
                result = CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed;  //this tells oobe core to retry
                didTaskRunInTime = false;
            }
            if (result == CompletionCodeEnum.InvalidParameter)
            {
                result = CompletionCodeEnum.LostCommunication; //shouldn't happen but we need to give a better error than InvalidParameter
            }

            _logger?.LogInfo(()=>$"---PerformGetOobeStatus final returned {result}, didTaskRunInTime:{didTaskRunInTime}");

            //shared session is having problems killing this
            if (onChange.ToLower() == "true")
            {
                _logger?.LogInfo(()=>$"---PerformGetOobeStatus _getActionsTimer _timerCount = {_timerCount}");
                // The last holder disposes the timer. For example, with two overlapping onChange
                // calls the count goes 1 then 2, the first to finish drops it to 1, and the second
                // disposes the timer and sets the count to 0.
                if (_getActionsTimer != null && _timerCount <= 1)
                {
                    _timerCount = 0;
                    _getActionsTimer.Dispose();
                    _getActionsTimer = null;
                    _logger?.LogInfo(()=>$"---PerformGetOobeStatus _getActionsTimer disposed _timerCount = {_timerCount}");
                }
                else
                {
                    _timerCount--;
                    _logger?.LogInfo(()=>$"---PerformGetOobeStatus _getActionsTimer decremented _timerCount = {_timerCount}");
                }
            }

            var localSetActionResult = false;

            // A dequeued command is marked completed locally and nothing is sent, so it is never
            // added as not complete.
            if (result == CompletionCodeEnum.CommandDequeued)
            {
                localSetActionResult = true;
                _actionCommands.UpdateCurrentStatus(owsAction, TaskStatusEnum.completed);
                _logger?.LogInfo(LogLevel.Debug, @"---PerformGetOobeStatus command dequeued (marking as completed) not sending SetActionCompletion");

            }
            else if (EventsInSessionCreation.Count > 0)
            {
                // Queued session-creation events are sent together with this completion.
                _logger?.LogInfo(LogLevel.Debug, @"---PerformGetOobeStatus errors sent in OwsEvents: #" + EventsInSessionCreation.Count());

                localSetActionResult = await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, EventsInSessionCreation.ToArray());

                // The events are cleared only after a successful send, so a failed report keeps
                // them for the next completion.
                if (localSetActionResult == true)
                {
                    EventsInSessionCreation.Clear();
                }
            }
            else
            {
                // Without pending events, the completion carries just the result and _sessionData.
                localSetActionResult = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            }

            // A failed report is recorded with the final, already-mapped result code.
            if (localSetActionResult == false)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---PerformGetOobeStatus");
        }

        #endregion

    }
}
