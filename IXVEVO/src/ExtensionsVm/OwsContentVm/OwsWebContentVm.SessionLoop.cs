/*
 * Creates an OWS session from the serialized session data, then runs a polling loop that fetches
 * setup commands for that session and runs each one on a background task, with at most six running
 * at once. CreateSession must run first because it sets _id, _installSessionBackId and
 * _sessionUrl, and AddCommandsToPendingActions refuses to fetch unless the session URL contains
 * the matching back id. AddCommandsToPendingActions fills _actionCommands and _exitActionCommands
 * and sets _noRemainingActions, which is what ends StartOwsLoop. The IsGettingCommands flag stops
 * two fetches from running at the same time. UpdateCompletedThreadCount prunes finished tasks, and
 * the loop uses its count to free slots and to trigger another fetch.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.OwsCommunication;
using Newtonsoft.Json.Linq;


#endregion

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        private async Task CreateSession()
        {
            _logger.LogEnter("StartOwsSession CreateSession");
            // Cancellation only changes the state here and the method keeps going; the retry loops
            // below test IsFlowCancelled, so they make no attempts and _id stays unchanged.
            if (IsFlowCancelled)
                CurrentState = OobeOwsState.Cancelled;

            _owsLib.IsPhone = IsPhone;

            // Because the loop tests `--retries >= 0`, the value 3 gives exactly three attempts:
            // the checks see 2, 1 and 0 and pass, and -1 ends the loop.
            int retries = 3;
            bool succeeded = false;
            // the nonData is saved and deleted for the CreateOwsSession for the SvsSessionController updateRegistrationsState(regData) that checks for rest call
            // registrationState == no_registration
            var nonDataSaved = _sessionData.nonData;
            _sessionData.nonData = null;
            IsUserSession = false;

            // The id token is blanked only when an access token is present, and it is not put back
            // afterwards, so later uses of _sessionData.user also see the empty id token.
            if (_sessionData.user != null && !string.IsNullOrWhiteSpace(_sessionData.user.authz_access_token))
            {
                // remove the key token as it should not go to the session creation logic
                // avoid sending the ID key since this session is authorized
                _sessionData.user.hpid_id_token = string.Empty;
            }

            var sessionJson = _owsLib.GetJsonString(_sessionData);
            _sessionData.nonData = nonDataSaved;

            _logger?.LogInfo($"CreateSession  nonData = registrationState = {_sessionData.nonData.registrationState}, autoFWUpdateCheck = {_sessionData.nonData.autoFWUpdateCheck}" +
                $" isGen2={_sessionData.nonData.isGen2orUcdePrinter}, isCmdCloud={_sessionData.nonData.isCdmCloudServicesSupported} cdmRegistration={_sessionData.nonData.registration}");

            // An empty serialization ends the method before any network call, leaving _id null so
            // later back-id checks fail.
            if (string.IsNullOrEmpty(sessionJson))
            {
                _logger?.LogInfo($"CreateOwsSession  json is null or empty");
                _id = null;
                return;
            }

            // Each pass sets StartSession again, so observers see the state on every attempt; the
            // loop stops at the first non-blank id.
            while (!succeeded && --retries >= 0 && !IsFlowCancelled)
            {
                try
                {
                    CurrentState = OobeOwsState.StartSession;
                    _id = await _owsLib.CreateOwsSession(sessionJson);
                    _logger?.LogInfo($"StartOwsSession  CreateOwsSession completed. _id is {_id}");
                    if (!string.IsNullOrWhiteSpace(_id))
                    {
                        // The back id is the text after the last dash, e.g. "ab-cd-42" gives "42";
                        // an id with no dash gives LastIndexOf -1, so Substring(0) keeps the whole
                        // id.
                        _installSessionBackId = _id.Substring(_id.LastIndexOf("-") + 1);
                        _logger?.LogInfo($"StartOwsSession  _installSessionIdBackup is {_installSessionBackId}");
                        succeeded = true;

                        // The first-print document is fetched only during OOBE, since it is now
                        // supplied only through session creation.
                        if (!IsPostOobe)
                        {
                            // firstPrint now is only downloaded from the session creation
                            FirstPrintUrl = _owsLib.FirstPrintUrl;
                            _owsLib.StartDownloadOfFirstPrintDoc(FirstPrintUrl);
                        }

                        // UserUrlForPatch needs to be set always so that it works for post-oobe flows coming from msft updates etc which don't set it.
                        UserUrlForPatch = _owsLib.UserUrlForPatch;

                        // This data shouldn't be longer living than the OOBE session. That's why we have this
                        // stored in OOBE specific instance of OobeSetupHelper
                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("ows_id", _id));

                        // Records a telemetry screen event carrying the new session id and sends
                        // it at once.
                        DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", @"/", "OwsSessionCreated", null,
                            null, "owsSessionId=" + _id, addAndSend: true);

                    }
                }
                catch (Exception exp)
                {
                    _logger?.LogException("exception in CreateSession", exp);
                }
                // The 100 ms pause happens only between failed attempts, so a success goes
                // straight on.
                if (!succeeded)
                    await Task.Delay(100);
            }

            // The session URL is requested only for a created session, with its own fresh budget
            // of three attempts.
            if (succeeded)
            {
                succeeded = false;
                retries = 3;
                while (!succeeded && --retries >= 0 && !IsFlowCancelled)
                {
                    try
                    {
                        CurrentState = OobeOwsState.GetSessionUrl;
                        _sessionUrl = await _owsLib.GetSessionUrl(_id);
                        // A blank URL counts as a failure and is retried, so _sessionUrl can end
                        // up blank or null after three misses.
                        if (!string.IsNullOrWhiteSpace(_sessionUrl))
                        {
                            succeeded = true;
                        }
                        _logger?.LogInfo($"StartOwsSession  GetSessionUrl completed. _sessionUrl is {_sessionUrl}");
                    }
                    catch (Exception exp)
                    {
                        _logger?.LogException("exception in GetSessionUrl ", exp);
                    }
                    if (!succeeded)
                        await Task.Delay(100);
                }
            }

            _logger.LogExit("StartOwsSession CreateSession");
        }

        private async Task StartOwsLoop(string sessionUri)
        {
            _logger?.LogEnter($"StartOwsLoop sessionUri:{sessionUri}");
            // currentThreadCount is kept by hand: it goes up by one for each dequeued action and
            // down by the completed counts that UpdateCompletedThreadCount returns.
            int maxConcurrentThreads = 6;
            int currentThreadCount = 0;

            // The first fetch fills the queue before the loop, so the first pass can dispatch at
            // once.
            await AddCommandsToPendingActions(sessionUri);

            // Only the server's noRemainingActions, the offline exit in
            // AddCommandsToPendingActions, or cancellation ends this loop.
            while (!_noRemainingActions && !IsFlowCancelled)
            {
                _logger?.LogInfo($"StartOwsLoop  --- while inner main loop --Thr:{Environment.CurrentManagedThreadId}--");
                if (_actionCommands != null && !_actionCommands.Queue.IsEmpty)
                {
                    // These two strings suppress repeat log lines: a line is written only when the
                    // queue count text changes, and resetting lastInnerLoopLog forces the next
                    // line out.
                    string lastInnerLoopLog = string.Empty;

                    string newInnerLoopLog = string.Empty;
                    // This loop has no delay; while six tasks are running it keeps polling
                    // UpdateCompletedThreadCount until one finishes and frees a slot.
                    while (!_actionCommands.Queue.IsEmpty)
                    {
                        newInnerLoopLog = $"StartOwsLoop  --- while inner loop --Thr:{Environment.CurrentManagedThreadId}-- {_actionCommands.Queue.Count}";
                        if (!newInnerLoopLog.Equals(lastInnerLoopLog, StringComparison.OrdinalIgnoreCase))
                        {
                            lastInnerLoopLog = newInnerLoopLog;
                            _logger?.LogInfo($"StartOwsLoop  --- while inner loop --Thr:{Environment.CurrentManagedThreadId}-- {_actionCommands.Queue.Count}");
                        }
                        Task t = null;
                        if (currentThreadCount < maxConcurrentThreads)
                        {
                            OwsAction actionToWorkOn;
                            if (_actionCommands.Queue.TryDequeue(out actionToWorkOn))
                            {
                                lastInnerLoopLog = string.Empty;
                                currentThreadCount++;
                                _logger?.LogInfo($"StartOwsLoop  --- inner loop --Thr:{Environment.CurrentManagedThreadId} -- start the task to perform {actionToWorkOn.command}");
                                // StartWebFrame goes through PerformSetupCommand, and every other
                                // command goes to PerformTasksInParallel; the lambda reads
                                // IsUserSession when the task runs, not when it is queued.
                                t = Task.Run(async () => 
                                {
                                    await (actionToWorkOn.command == OwsSupportedActionsEnum.StartWebFrame ? PerformSetupCommand(actionToWorkOn, IsUserSession) : PerformTasksInParallel(sessionUri, actionToWorkOn));
                                }
                                );
                                // Adding the task to QueueTasks lets UpdateCompletedThreadCount
                                // count it when it finishes; UpdateDetails links the action to its
                                // task and marks it queued.
                                _actionCommands.QueueTasks.Add(t);
                                _actionCommands.UpdateDetails(actionToWorkOn, t, TaskStatusEnum.queued);
                                _logger?.LogInfo($"StartOwsLoop  --- inner loop --Thr:{Environment.CurrentManagedThreadId} -- added {actionToWorkOn.command} to the queue {t.Id}");

                                if (actionToWorkOn.command == OwsSupportedActionsEnum.StopWebFrame)
                                {
                                    // The id of the StopWebFrame task is kept in _saveStopId.
                                    _saveStopId = t.Id;
                                }
                            }
                        }
                        // Every task that finishes frees a slot and triggers a new fetch, so
                        // commands the server issues in response to finished work are picked up
                        // quickly.
                        var countCompleted = UpdateCompletedThreadCount();
                        if (countCompleted > 0)
                        {
                            lastInnerLoopLog = string.Empty;
                            currentThreadCount = currentThreadCount - countCompleted;
                            _logger?.LogInfo($"StartOwsLoop  when a task is complete do another AddCommandsToPendingActions -- countCompleted = {countCompleted} --Thr:{Environment.CurrentManagedThreadId}-- {_actionCommands.Queue.Count}");
                            await AddCommandsToPendingActions(sessionUri);
                        }
                    }
                }
                else
                {
                    // With an empty queue the loop waits one second per pass, which sets how often
                    // the session is polled while idle.
                    await Task.Delay(1000);
                    var countCompleted = UpdateCompletedThreadCount();
                    if (countCompleted > 0)
                    {
                        currentThreadCount = currentThreadCount - countCompleted;
                        _logger?.LogInfo($"StartOwsLoop  when a task is complete do another AddCommandsToPendingActions -- countCompleted = {countCompleted} --Thr:{Environment.CurrentManagedThreadId}-- {_actionCommands.Queue.Count}");
                        await AddCommandsToPendingActions(sessionUri);
                    }
                    Task t = null;
                    // At most one failed completion is taken per pass, and only while a slot is
                    // free; an item whose StillOpen is false is dequeued and dropped.
                    if ((currentThreadCount < maxConcurrentThreads) && _actionCommands.FailedQueue.TryDequeue(out var failedActionCompletionToWorkOn))
                    {
                        if (failedActionCompletionToWorkOn.StillOpen)
                        {
                            _actionCommands.QueueTasks.Add(t = Task.Run(async () =>
                            {
                                await PerformFailedReportCompletion(failedActionCompletionToWorkOn);
                            }
                            ));
                        }

                        _logger?.LogInfo($"StartOwsLoop  --- inner loop --Thr:{Environment.CurrentManagedThreadId} -- added PerformFailedReportCompletion({(t == null ? "null" : t.Id.ToString())}) to the queue");
                    }
                    
                    if (countCompleted <= 0)
                    {
                        _logger?.LogInfo($"StartOwsLoop  ---inner loop start another AddCommandsToPendingActions - countCompleted:{countCompleted} _actionCommands.Queue.IsEmpty and no failed actions need to wait for timer to get more commands - Thr:{Environment.CurrentManagedThreadId}--");
                        await AddCommandsToPendingActions(sessionUri);
                    }
                }
                
            }

            // This cleanup runs only when no actions remain; a cancelled flow leaves the timers
            // and the running tasks as they are.
            if (_noRemainingActions)
            {
                if (_stopTimer != null)
                {
                    _stopTimer.Dispose();
                    _stopTimer = null;
                }
                if (_getActionsTimer != null)
                {
                    _getActionsTimer.Dispose();
                    _getActionsTimer = null;
                }

                string s = "ActionQueueTasks:";
                int count = 0;
                if (_actionCommands?.QueueTasks != null)
                {
                    List<Task> ActionQueueTasksNotDone = new List<Task>();
                    foreach (Task task in _actionCommands.QueueTasks)
                    {
                        // Only tasks that have not finished are awaited; the ids and statuses go
                        // into the log text s.
                        if (!task.IsCanceled && !task.IsCompleted && !task.IsFaulted)
                        {
                            ActionQueueTasksNotDone.Add(task);
                            s += $"{task.Id}:{task.Status},     ";
                            count++;
                        }
                    }
                    _logger?.LogInfo($"---StartOwsLoop  --inner loop --Thr:{Environment.CurrentManagedThreadId} waiting for {count}  ActionQueueTasks to complete", s);
                    if (ActionQueueTasksNotDone.Count > 0)
                    {
                        try
                        {
                            await Task.WhenAll(ActionQueueTasksNotDone);
                        }
                        catch (AggregateException exp)
                        {
                            _logger?.LogException("---StartOwsLoop Thr:{System.Environment.CurrentManagedThreadId} AggregateException in _noRemainingActions", exp);
                        }
                    }
                }
            }

            _logger?.LogExit($"StartOwsLoop sessionUri:{sessionUri}");
        }

        /// <summary>
        /// Removes every task whose IsCompleted is true, which covers success, fault and
        /// cancellation, and returns how many it removed. For example, [finished, running, faulted]
        /// returns 2 and leaves only the running task; a null _actionCommands returns 0.
        /// </summary>
        private int UpdateCompletedThreadCount()
        {
            _logger?.LogEnter("");
            int countCompleted = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("Update ActionQueueTasks:");
            if (_actionCommands != null)
            {
                _actionCommands.QueueTasks?.RemoveAll(x =>
                {
                    if (x.IsCompleted)
                    {
                        countCompleted++;
                        sb.Append($"complete {x.Id}:{x.Status},  ");
                    }
                    else
                    {
                        sb.Append($"not complete {x.Id}:{x.Status},  ");
                    }

                    return x.IsCompleted;
                });
            }
            _logger?.LogExit($"ActionQueueTasks countCompleted = {countCompleted} {sb.ToString()}");
            return countCompleted;
        }

        /// <summary>
        /// Does the same pruning and counting as UpdateCompletedThreadCount, but on the exit-action
        /// tasks in _exitActionCommands.
        /// </summary>
        private int UpdateExitActionsCompletedThreadCount()
        {
            _logger?.LogEnter("");
            int countCompleted = 0;
            string s = "Update ExitActionQueueTasks";
            if (_exitActionCommands != null)
            {
                _exitActionCommands.QueueTasks?.RemoveAll(x =>
                {
                    if (x.IsCompleted)
                    {
                        countCompleted++;
                        s += $"complete {x.Id}:{x.Status},  ";
                    }
                    else
                    {
                        s += $"not complete {x.Id}:{x.Status},  ";
                    }

                    return x.IsCompleted;
                });
            }
            _logger?.LogExit($"ExitActionQueueTasks countCompleted = {countCompleted} {s}");
            return countCompleted;
        }

        /// <summary>
        /// Fetches the next batch of commands, sorts them into queues, cancels tasks the server
        /// marked stopped, and sets the end-of-session flags; the guards below make it return early
        /// without fetching.
        /// </summary>
        private async Task AddCommandsToPendingActions(string sessionUrl )
        {
            if ( IsFlowCancelled)
            {
                _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions ExitOobeSetup is true -- exiting");
                return;
            }
            // This flag keeps a second fetch from starting while one is in progress, for example
            // when loop passes follow each other quickly.
            if ( IsGettingCommands)
            {
                _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions is in process -- exiting");
                return;
            }
            // The URL must contain the back id of the active session type, so a call made with
            // another session's URL returns early; for example, back id "42" passes any URL that
            // contains "42".
            if (IsUserSession)
            {
                if (string.IsNullOrEmpty(_userSessionBackId))
                {
                    _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions from wrong session empty _userSessionBackId");
                    return;
                }
                if (!sessionUrl.Contains(_userSessionBackId))
                {
                    _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions from wrong session mismatch _userSessionBackId");
                    return;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_installSessionBackId))
                {
                    _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions from wrong session empty _installSessionBackId");
                    return;
                }
                if (!sessionUrl.Contains(_installSessionBackId))
                {
                    _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions from wrong session mismatch _installSessionBackId");
                    return;
                }
            }

            _logger?.LogEnter($"---StartOwsLoop::AddCommandsToPendingActions Thr:{Environment.CurrentManagedThreadId} start session:{sessionUrl}");

            // The flag is set before the await and cleared at the end of the method, and it covers
            // the whole processing of the batch.
            IsGettingCommands = true;
            OwsActions commands = await _owsLib.GetSetupCommands(sessionUrl);
            if (commands != null)
            {
                if (commands.actions?.Count > 0)
                {
                    _logger?.LogInfo($"---StartOwsLoop::AddCommandsToPendingActions remaining actions: {commands.actions}", true);
                    _logger?.LogInfo(() => $"---StartOwsLoop::AddCommandsToPendingActions got {commands.actions.Count} actions");
                    foreach (var action in commands.actions)
                    {
                        // One timestamp per received command, in round-trip "O" format, stored in
                        // the OOBE-scoped SaveTimeStamps list.
                        OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("GetSetupCommand_" + action.command.ToString(), DateTime.Now.ToString("O") ?? ""));
                        // RegisterMfp is awaited inline, so it finishes before the rest of the
                        // batch is queued.
                        if (action.command == OwsSupportedActionsEnum.RegisterMfp)
                        {
                            await PerformSetupCommand(action, IsUserSession);
                        }
                        else if (action.command == OwsSupportedActionsEnum.PerformPostOwsActivities)
                        {
                            // Any earlier copy of this command is removed and PostOwsActivities is
                            // reset, so the newly received action starts from a clean list.
                            _actionCommands.RemoveCommand(action);
                            if (PostOwsActivities != null)
                            {
                                PostOwsActivities.Clear();
                                PostOwsActivities = null;
                            }
                            _actionCommands.Enqueue(action);
                        }
                        else
                        {
                            _actionCommands.Enqueue(action);
                        }
                    }

                    if (_actionCommands.QueueTaskDetails?.Count > 0)
                    {
                        // Picks tasks whose next status is stopped and that are not already
                        // cancelled or completed; each one with a token source is cancelled and
                        // then marked cancelled.
                        List<TaskDetails> stoppedActionsToCancel = _actionCommands.QueueTaskDetails.Where(td => td.nextStatus == TaskContinueEnum.stopped &&
                                                                                                         td.currentStatus != TaskStatusEnum.cancelled &&
                                                                                                         td.currentStatus != TaskStatusEnum.completed).ToList();
                        if (stoppedActionsToCancel != null && stoppedActionsToCancel.Count > 0)
                        {
                            _logger?.LogInfo(() => $"found stopped commands:{stoppedActionsToCancel.Count}");
                            foreach (var stoppedAction in stoppedActionsToCancel)
                            {
                                if (stoppedAction.cts != null)
                                {
                                    stoppedAction.cts.Cancel();
                                    _logger?.LogInfo(() => $"sending Cancel event to {stoppedAction.action.command} status:{stoppedAction.currentStatus}");
                                    var newStoppedTask = _actionCommands.UpdateCurrentStatus(stoppedAction.action, TaskStatusEnum.cancelled, null);
                                    if (newStoppedTask != null)
                                    {
                                        _logger?.LogInfo(() => $"AddCommandsToPendingActions  {newStoppedTask.action.command} {newStoppedTask.currentStatus}-{newStoppedTask.nextStatus}");
                                    }
                                    else
                                        _logger?.LogInfo($"newTd is null");
                                }
                            }
                        }
                        else
                            _logger?.LogInfo($"no stopped commands found");
                    }

                }
            }

            // observers might be notified several times during the OWS session moderated by this bool Notify_noremainingActions
            // unlike the onHold, onHold commands we can just return after getting the commands
            // Since the subobservers may not respond to the first Notify_noremainingActionscall then we need to call Notify_noremainingActions
            // until they do something at there end
            if (commands != null && commands.noRemainingActions)
            {
                // We don't want to replace the FwUpdate session in the GetAction call so we have this FwUpdate sesssion hack
                if (CurrentState != OobeOwsState.InFwUpdate)
                {
                    CurrentState = OobeOwsState.EndSession;
                }

                // Setting this flag makes StartOwsLoop exit after its current pass; the server can
                // report it on several fetches, and each one repeats this block.
                _noRemainingActions = true;

                if (commands.onboardingStageServiceResult != null)
                {
                    OnboardingStageServiceResult = commands.onboardingStageServiceResult;
                }

                // For sessions where the _oobeSessionData.user object is provided we mark AppPrivacyNoticeAccepted as true
                if (IsUserSession)
                {
                    AppPrivacyNoticeAccepted = true;
                }

                // ShowWebFrame is bound UI state, so it is cleared on the UI thread and only when
                // it is currently set.
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    if (ShowWebFrame)
                    {
                        ShowWebFrame = false;
                    }
                });

                _logger?.LogInfo("---StartOwsLoop::AddCommandsToPendingActions _noRemainingActions is to true", true);
            }

            if (commands != null)
            {
                // New exit actions replace the previous ones only when the batch has at least one;
                // an empty or missing list keeps the old set.
                if (commands.exitActions?.Count > 0 && _exitActionCommands != null)
                {
                    _logger?.LogInfo($"---StartOwsLoop::AddCommandsToPendingActions got _exitActionCommands");
                    _exitActionCommands.Clear();
                    foreach (var action in commands.exitActions)
                    {
                        _exitActionCommands.Enqueue(action);
                    }
                }
            }
            // check if the first command is stop and resutUrl = ServerIssue
            // we cannot use the DNS check for this since on the way down
            if (commands != null && commands.noRemainingActions)
            {
                // A first action of StopWebFrame with resultUrl "ServerIssue" marks a server-side
                // failure: the exit commands are requested and privacy acceptance is reset.
                List<OwsAction> actions = commands.actions;
                if (actions != null && actions.Count() > 0)
                {
                    OwsAction firstAction = commands.actions[0];
                    if (firstAction?.command == OwsSupportedActionsEnum.StopWebFrame)
                    {
                        if (firstAction?.resultUrl == "ServerIssue")
                        {
                            DoExitCommands = true;
                            AppPrivacyNoticeAccepted = false;
                            _noRemainingActions = true;     // the call in OobeContentPage create the DelegateCommand ExitSetupDelegateCommand when this is true
                                                            // so if we are going to do the exitActions then we want to keep the button grayed out
                        }
                    }
                }
            }

            // this is to exit faster when the session web url was not able to communicate commands
            if (ConnectionHelper != null                        // for mobile we needed to workaround ForegroundService still needing to be changed
                && !ConnectionHelper.IsInternetAvailable("")    // for mobile the System.Net.NetworkInformation.IsInternetAvailable doesn't work properly during setup
                && commands == null                             // if we have commands we are connected and will use server message to exit
                && _logonService.LoginCancelled)                //if the user cancel logic in we don't want to exit while it is running - we also don');t want to leave an session running to due to when user cancels
                                                                // we are not connected to the web so we need to wind this thread down
            {
                // All four conditions must hold: a connection helper is present, there is no
                // internet, the fetch returned nothing, and login was cancelled; only then does
                // the loop stop without a server message.
                _noRemainingActions = true;
            }

            // The flag is cleared only after all processing, so another fetch can run on the next
            // loop pass.
            IsGettingCommands = false;
            _logger?.LogExit($"---StartOwsLoop::AddCommandsToPendingActions Thr:{Environment.CurrentManagedThreadId} done");
        }
    }
}
