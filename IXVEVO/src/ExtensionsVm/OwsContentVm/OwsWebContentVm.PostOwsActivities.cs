/*
 * Runs the onboarding steps that follow the main web flow. It starts a firmware update and polls
 * it to an end state, and it stores a timed marker setting that moves the screen into the
 * firmware-update state. It builds the PostOwsActivities table from an onboarding context or from
 * an action's parameters, appends a completion code to a page address for the web view, and runs a
 * device request with an optional timeout. The action handlers share one ending: they report
 * completion through _owsLib.SetActionCompletion and, when that returns false, hand the action and
 * its result to _actionCommands.AddNotComplete.
 */
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.EventService;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.WebView;

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Starts a firmware update on the device, then polls its status every 3 seconds until it
        /// reaches ReadyToReboot (success), a cancelled or unknown state (failure), three status
        /// queries fail (treated as success), or the token is cancelled (failure). The last status seen is always handed to
        /// setFwUdateStatus, even when the start request is refused.
        /// </summary>
        private async Task<bool> TriggerAndCheckFwStatus(DeviceDataContract device,
            Jarvis.DeviceSvcs.Definitions.FWUpdateStatus startStatus,
            Action<Jarvis.DeviceSvcs.Definitions.FWUpdateStatus> setFwUdateStatus,
            CancellationToken cts,
            Action<string> setTreeAsText)
        {
            _logger?.LogEnter();

            bool success = false;
            bool statusSuccess = false;
            // The Idle value is replaced by startStatus at once, so when the start request is
            // refused the caller gets startStatus back unchanged.
            Jarvis.DeviceSvcs.Definitions.FWUpdateStatus fwUpdateStatus = Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.Idle;
            fwUpdateStatus = startStatus;

            var fWUpdateType = Jarvis.DeviceSvcs.Definitions.FWUpdateType.OD;

            // Cancellation is checked here, around each status query and before each poll. A token
            // cancelled after this point ends the loop at its next round.
            if (await _deviceManager.DeviceOperationService.InitiateStartFWUpdate(device) && !cts.IsCancellationRequested)
            {
                _logger?.LogInfo("kick AFU started");
                //wait a bit befor query new state
                await Task.Delay(3000);

                //check until "CurrentFirmwareStatus": "READY_TO_REBOOT"
                bool done = false;

                // Counts failed status queries and is never reset, so the failures need not come
                // one after another.
                int count = 0;
                while (!done && !cts.IsCancellationRequested)
                {
                    // The callback writes the captured local fwUpdateStatus, so the checks below
                    // read whatever status the latest query reported.
                    var firstPrintUpdateNeededTask = _deviceManager.DeviceOperationService.GetFirmwareUpdateStatus(device,
                   fStatus =>
                   {
                       fwUpdateStatus = fStatus;
                   }, fwType => fWUpdateType = fwType, setTreeAsText);

                    try
                    {
                        // On cancellation the exception is swallowed and statusSuccess keeps the
                        // value it had from the previous round, false in the first round.
                        statusSuccess =
                            await this.WithCancellation<bool>(firstPrintUpdateNeededTask, cts);
                    }
                    catch (OperationCanceledException) { }
                    // A query still running here is awaited through a continuation, which finishes
                    // whether the query succeeds, faults or is cancelled, so no exception from it
                    // reaches this method.
                    if (!firstPrintUpdateNeededTask.IsCompleted)
                    {
                        await firstPrintUpdateNeededTask.ContinueWith((rtask) =>
                        {
                            return;
                        });
                    }

                    // By this point the query has finished, either on its own or through the wait
                    // above.
                    if (firstPrintUpdateNeededTask.IsCompleted)
                    {
                        _logger?.LogInfo(() => "get fw update " + fwUpdateStatus.ToString());
                        if (statusSuccess)
                        {
                            // Any other status, such as one still in progress, leaves done false
                            // and polling goes on.
                            if (fwUpdateStatus == Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.ReadyToReboot)
                            {
                                done = true;
                                success = true;
                            }
                            else if (fwUpdateStatus == Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.Cancelled ||
                              fwUpdateStatus == Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.CancelledByInProcess ||
                              fwUpdateStatus == Jarvis.DeviceSvcs.Definitions.FWUpdateStatus.Unknown)
                            {//no installation action in between done
                                success = false;//error
                                done = true;
                            }
                        }
                        else
                        {
                            // Example: failed queries in rounds 1, 4 and 6 raise count to 1, 2 and
                            // then 3, and at 3 the loop ends and reports success.
                            if (++count > 2)
                            {
                                //ignore
                                done = true;
                                success = true;
                            }
                        }
                    }
                    // Each round therefore takes at least 3 seconds plus the time of the query.
                    if (!done)
                    {
                        await Task.Delay(3000);
                    }
                }
                _logger?.LogInfo(() => $"ret {success}");
            }
            else
            {
                success = false;//error
                _logger?.LogInfo("kick AFU could not be started ERROR_FW_UPDATE_PUT_NOT_ACCEPTED_BY_PRINTER");
            }

            // Runs on both paths, after the polling loop and after a refused start.
            setFwUdateStatus.Invoke(fwUpdateStatus);
            _logger?.LogExit(() => $"ret {success}");
            return success;
        }

        private async Task PerformExitPostFwUpdate(OwsAction owsAction, bool fromUserSession = false)
        {
            _logger?.LogEnter("---PerformExitPostFwUpdate");
            // Becomes Success only when the device has a Uuid and _appSettings is set. Otherwise
            // the action is still reported, with InvalidParameter.
            var result = CompletionCodeEnum.InvalidParameter;

            bool showProgess = false;
            int duration = 0;

            if (owsAction.Params.ContainsKey("showProgress"))
            {
                var param = owsAction.Params["showProgress"]?.ToString();
                // Only the text "true", in any letter case, turns progress on.
                showProgess = param.ToLower() == "true";
            }

            if (owsAction.Params.ContainsKey("duration"))
            {
                var param = owsAction.Params["duration"]?.ToString();
                // Read as seconds, since it is added with AddSeconds below. Convert.ToInt32 turns
                // a null string into 0 and throws FormatException for text that is not a number.
                duration = System.Convert.ToInt32(param);
                if (_developerSettings != null && _developerSettings.IsCustomFeatureEnabled("UseExtraTimeForDiscoverPrinter") == true)
                {
                    // This 900-second override applies only when a duration parameter was sent.
                    duration = 15 * 60;
                }
            }

            string settingName;

            if (!string.IsNullOrEmpty(CurrentDevice.Uuid) && _appSettings != null)
            {
                var uuid = CurrentDevice.Uuid;
                // Lower-casing makes the setting name the same whatever case the device reports
                // its Uuid in.
                uuid = uuid.ToLower();
                settingName = owsAction.command.ToString() + "_" + uuid;
                // A marker stored earlier under this command-and-uuid name is deleted before the
                // new one is written.
                var oldSetting = await CommonHelper.GetSettingPartial(settingName);
                if (!String.IsNullOrEmpty(oldSetting?.SettingName))
                {
                    await CommonHelper.DeleteSetting(oldSetting.SettingName);
                    _logger?.LogInfo($"delete setting {oldSetting?.SettingName}");
                }

                // Uses local time, and its Ticks are stored in the setting name.
                var endTime = System.DateTime.Now.AddSeconds(duration);
                // The name carries the flags, and the stored value is just "True". Example:
                // command X, uuid ab12, progress on gives "X_ab12_Progress_<ticks>". With progress
                // off it gives "X_ab12__<ticks>".
                var settingName2 = owsAction.command.ToString() + "_" + uuid + "_" + (showProgess ? "Progress" : "")
                  + "_" + endTime.Ticks.ToString();

                await CommonHelper.SaveSetting(settingName2, System.Boolean.TrueString);

                _logger?.LogInfo($"save setting {settingName2} ");
                // The state changes only after the new marker has been saved.
                CurrentState = OobeOwsState.InFwUpdate;
                _logger?.LogInfo($"---PerformExitPostFwUpdate setting: {settingName2} CurrentState:{CurrentState}");

                result = CompletionCodeEnum.Success;
             }
            // Runs whether or not the marker was written, so the action is always answered with
            // the result reached above.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit(() => $"---PerformExitPostFwUpdate returns {result}");
        }

        private void ParseExitOobePostOwsActivities(JObject onboardingContext)
        {
            _logger?.LogEnter("");
            // SelectToken gives null when the path is absent, which skips both blocks below. If
            // the path is present, the cast needs exitOobe to be a JSON object.
            var session = (JObject)onboardingContext.SelectToken("sessionContext.app.exitOobe");
            if (session?.ContainsKey("firstPrintPdfUrl") == true)
            {
                try
                {
                    var firstPrintUrl = session["firstPrintPdfUrl"];
                    if (firstPrintUrl != null)
                    {

                        _logger.LogInfo(() => "found pdf :" + firstPrintUrl.Value<string>());
                        // The URL is stored even when it is empty. Only a non-empty URL is passed
                        // on and its download started.
                        FirstPrintUrl = firstPrintUrl.Value<string>();
                        if (!string.IsNullOrEmpty(FirstPrintUrl))
                        {
                            _owsLib.FirstPrintUrl = FirstPrintUrl;
                            _owsLib.StartDownloadOfFirstPrintDoc(FirstPrintUrl);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException("cannot convert onboardingContext ", e);
                }

            }

            // Checked on its own, so a failure while reading the PDF URL, which is logged above,
            // does not stop the activities from being read.
            if (session?.ContainsKey("activities") == true)
            {
                try
                {


                    var activityArray = session["activities"];
                    // Passing false lets the OD activity format be tried when UsingODFlow is set.
                    this.Activity2PostOwsActivities(activityArray, false);

                }
                catch (Exception e)
                {
                    _logger.LogException("cannot convert onboardingContext ", e);
                }

            }

            _logger?.LogExit("");
        }

        private void Activity2PostOwsActivities(object activityArray, bool fromUserSession)
        {
            _logger?.LogEnter("");
            var postOwsActs = new Dictionary<string, bool>
            {
            };

            if (activityArray != null)
            {
                // Re-parses the array from its text, so the loop below works on new tokens rather
                // than on the caller's.
                var jsonActivityArray = JToken.Parse(((activityArray as JArray)).ToString());
                if (jsonActivityArray != null)
                {
                    foreach (JToken act in jsonActivityArray)
                    {
                        // Entries with no child values, such as bare primitives or empty objects,
                        // are skipped.
                        if (act.HasValues)
                        {
                            // Two entry shapes are read. One is an OD object with name and
                            // enabled, e.g. {"name":"print","enabled":true}. The other is a
                            // single-property object, e.g. {"print":true}, where only the first
                            // property counts.
                            if (UsingODFlow && !fromUserSession)
                            {
                                OdActivity posAct = JsonConvert.DeserializeObject<OdActivity>(act.ToString());
                                if (posAct != null && posAct.name != null)
                                {
                                    // Dictionary.Add throws ArgumentException for a name that is
                                    // already present, which ends the parse.
                                    postOwsActs.Add(posAct.name, posAct.enabled);
                                }
                                else
                                {
                                    JToken prop = act.First;
                                    // Fallback for OD-flow entries without a name. The cast to
                                    // bool throws if the first property is not a boolean.
                                    postOwsActs.Add(((JProperty)prop).Name, (bool)((JProperty)prop).Value);
                                }
                            }
                            else
                            {
                                JToken prop = act.First;
                                postOwsActs.Add(((JProperty)prop).Name, (bool)((JProperty)prop).Value);
                            }
                        }
                    }
                }
            }

            // postOwsActs is never null. An empty or missing list leaves the existing
            // PostOwsActivities untouched.
            if (postOwsActs != null && postOwsActs.Count > 0)
            {
                if (this.PostOwsActivities != null)
                {
                    // Clearing before replacing empties the old dictionary for anyone still
                    // holding a reference to it.
                    this.PostOwsActivities.Clear();
                    this.PostOwsActivities = null;
                }

                this.PostOwsActivities = new Dictionary<string, bool>();
                foreach (var act in postOwsActs)
                {
                    // Only enabled activities are kept, each stored with value false. Example:
                    // [{"a":true},{"b":false}] gives {a:false}.
                    if (act.Value == true)
                    {
                        this.PostOwsActivities.Add(act.Key, false);
                    }
                }

                // A list in which nothing is enabled leaves the property null rather than empty.
                if (this.PostOwsActivities.Count <= 0)
                {
                    this.PostOwsActivities = null;
                }

            }
            _logger?.LogExit(() => $"PostOwsActivities count:{this.PostOwsActivities?.Count}");
        }
        private async Task SavePostOwsActivities(OwsAction owsAction, bool fromUserSession = false)
        {
            _logger?.LogEnter("---SavePostOwsActivities");
            var cmd = owsAction.command.ToString();
            var result = CompletionCodeEnum.InvalidParameter;
            // Paired with the End_Perform stamp below, both in round-trip ("O") date format.
            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_Perform" + cmd, System.DateTime.Now.ToString("O") ?? ""));

            var action = SimpleUiAction.ScreenDisplayed;
            DataCollector.Instance.AddToSimpleUiEventDataArray(action, DataCollector.Instance.CurrentScreen, null, "/", "Start" + cmd);

            if (owsAction.Params.ContainsKey("activities"))
            {
                var activityArray = owsAction.Params["activities"];
                // Parsed before completion is reported, so PostOwsActivities is already updated
                // when the action is answered.
                Activity2PostOwsActivities(activityArray, fromUserSession);
            }

            var bres = false;
            // The action is reported as Success whether or not an activities list was present.
            result = CompletionCodeEnum.Success;
            if (fromUserSession)
            {
                // A user-session action is answered against _userSessionData and passes true.
                // Others use _sessionData.
                bres = await _owsLib.SetActionCompletion(owsAction, result, _userSessionData, true);
            }
            else
            {
                bres = await _owsLib.SetActionCompletion(owsAction, result, _sessionData);
            }

            if (!bres)
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }


            OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_Perform" + cmd, System.DateTime.Now.ToString("O") ?? ""));
            action = SimpleUiAction.ScreenDisplayed;
            DataCollector.Instance.AddToSimpleUiEventDataArray(action, DataCollector.Instance.CurrentScreen, null, "/", "End" + cmd);

            _logger?.LogExit(() => $"---SavePostOwsActivities returns {result}");
        }

        #region deprecated


        private async Task<bool> PerformPutUserToken(object user, bool fromUserSession)
        {
            // Without a patch URL nothing is sent and the method returns false.
            if (string.IsNullOrWhiteSpace(this.UserUrlForPatch))
            {
                return false;
            }

            string userJsonString = null;

            // Both branches do the same work. The direct cast lets a null user through to the
            // error log, while a value of another type throws InvalidCastException.
            if (fromUserSession)
            {
                var owsUser = (OwsUser)user;
                if (owsUser != null)
                {
                    userJsonString = _owsLib.GetJsonString<OwsUser>(owsUser);
                }
                else
                {
                    _logger?.LogError(() => $"---PerformPutUserToken cannot convert to OwsUser {user}");
                }

            }
            else
            {
                var owsUser = (OwsUser)user;
                if (owsUser != null)
                {
                    userJsonString = _owsLib.GetJsonString<OwsUser>(owsUser);
                }
                else
                {
                    _logger?.LogError(() => $"---PerformPutUserToken cannot convert to OwsUser {user}");
                }

            }

            if (string.IsNullOrWhiteSpace(userJsonString))
            {
                _logger?.LogError(() => "---PerformPutUserToken:FAILED " + userJsonString);
            }
            else
            {
                _logger?.LogInfo(() => "---PerformPutUserToken: " + userJsonString.Length + " chars");
            }


            // The update is attempted with whatever the serialisation produced, including null,
            // and its result is returned as is.
            bool bres = await _owsLib.UpdateOwsSession(this.UserUrlForPatch, userJsonString);

            return bres;

        }

        /// <summary>
        /// Appends completionCode=&lt;int value of result&gt; to the page and navigates there on
        /// the UI thread. A fragment longer than "#" gets "&amp;..." added. Otherwise a non-empty
        /// query gets "&amp;..." added. Otherwise the code becomes the whole query. Nothing happens
        /// for an empty page or an Unknown result.
        /// </summary>
        private async Task UpdateWebview(string oobeShowPage, CompletionCodeEnum result)
        {
            _logger?.LogEnter(() => $"UpdateWebview {oobeShowPage} result:{result}");
            var navigate = string.Empty;
            if (!string.IsNullOrWhiteSpace(oobeShowPage) &&
                result != CompletionCodeEnum.Unknown)
            {
                UriBuilder uriBuilder = new UriBuilder(oobeShowPage);
                // Example: a result whose integer value is 5 gives "completionCode=5".
                var resultQuery = string.Format("{0}={1}", "completionCode", (int)result);

                if (uriBuilder.Fragment != null && uriBuilder.Fragment.Length > 1)
                {
                    uriBuilder.Fragment += "&" + resultQuery;
                }
                else if (uriBuilder.Query != null && uriBuilder.Query.Length > 1)
                {
                    // The Query getter includes the leading "?", which is removed before the
                    // joined query is set. For example, "?a=1" becomes "a=1&completionCode=5".
                    uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + resultQuery;
                }
                else
                {
                    uriBuilder.Query = resultQuery;
                }


                navigate = uriBuilder.ToString();
                _logger?.LogInfo(() => "---UpdateWebview:" + navigate);
                // NavigateUri is assigned inside the UI-thread callback, and the log that follows
                // it runs only after the assignment.
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    NavigateUri = navigate;
                    _logger?.LogInfo(() => "---UpdateWebview:" + this.NavigateUri + " done");
                });
            }

            _logger?.LogExit(() => "ret " + navigate);
        }

        private async Task PerformExecuteCdmRequest(OwsAction owsAction)
        {

            _logger?.LogEnter("---PerformExecuteCdmRequest");

            string Method = null;
            string Path = null;
            JObject Payload = null;
            CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;

            _logger?.LogInfo(() => $"---PerformSetupCommand PerformExecuteCdmRequest param = {owsAction}");

            if (owsAction.Params.ContainsKey("method"))
            {
                // A method key holding null leaves Method null instead of falling back to GET.
                Method = owsAction.Params["method"]?.ToString();
            }
            else
            {
                Method = "GET";
            }

            _logger?.LogInfo(() => "---PerformExecuteCdmRequest method = " + Method);

            if (owsAction.Params.ContainsKey("path"))
            {
                Path = owsAction.Params["path"]?.ToString();
            }

            _logger?.LogInfo(() => "---PerformExecuteCdmRequest path = " + Path);

            int suggestedTimeout = -1;

            if (owsAction.Params.ContainsKey("timeout"))
            {
                // Taken as seconds. With no timeout key the value stays -1, which means no time
                // limit below.
                suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
            }
            _logger?.LogInfo(() => $"---PerformExecuteCdmRequest suggestedTimeout = {suggestedTimeout}");

            if (owsAction.Params.ContainsKey("payload"))
            {
                try
                {
                    // JObject.FromObject throws for a value that does not serialise to a JSON
                    // object, such as a string or an array. That case falls through to
                    // ParsePayloadParams.
                    Payload = JObject.FromObject(owsAction.Params["payload"]);
                }
                catch (System.Exception e) { _logger?.LogException("payload as jobject failed", e); };

                if (Payload == null)
                {
                    try
                    {
                        Payload = ParsePayloadParams(owsAction);
                    }
                    catch (System.Exception e) { _logger?.LogException("payload as ParsePayloadParams failed", e); };
                }

                _logger?.LogInfo(() => $"---PerformExecuteCdmRequest JObject payload ={Payload}");
            }

            _logger?.LogInfo(() => "---PerformExecuteCdmRequest payload = " + Payload?.ToString());
            IXVEVO.Jarvis.DeviceSvcs.Definitions.StringResponseResult resp = null;

            bool didTaskRunInTime = true;
            try
            {
                // Example: a timeout of "30" gives a 30-second token, and -1 gives an infinite
                // one. suggestedTimeout is also passed to the inner call.
                var timeout = suggestedTimeout < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(suggestedTimeout);
                // The token source is disposed once the awaited call has returned or thrown.
                using (var cancelTokenSource = new CancellationTokenSource(timeout))
                {
                    result = await PerformExecuteCdmRequestWithTimeout(Method, Path, Payload?.ToString(), suggestedTimeout,
                    (r) =>
                    {
                        resp = r;
                    },
                  owsAction, cancelTokenSource.Token);
                }
            }
            catch (OperationCanceledException ex)
            {
                // result is not assigned when the call throws, so it keeps InvalidParameter.
                didTaskRunInTime = false;
                _logger?.LogException(() => "---PerformExecuteCdmRequest OperationCanceledException:", ex);
            }

            _logger?.LogInfo(() => $"---PerformExecuteCdmRequest start returned {result}");


            // A TimedOut result from the inner call also counts as not in time. The flag is only
            // logged.
            if (result == CompletionCodeEnum.TimedOut)
            {
                didTaskRunInTime = false;
            }

            _logger?.LogInfo(() => $"---PerformExecuteCdmRequest final returned {result}, didTaskRunInTime:{didTaskRunInTime}");

            OwsEvent[] events = null;
            // An event is attached only when a response came back, and its description is
            // "ExecuteCdmRequestFailed" whatever the status code.
            if (resp != null)
            {
                var eventList = new List<OwsEvent>();
                var owsEvent = new OwsEvent
                {
                    Method = Method,
                    Path = Path,
                    Protocol = OwsEventProtocol.HTTP,
                    ResponseCode = resp.StatusCode,
                    ResponseHeaders = null,
                    Description = "ExecuteCdmRequestFailed",
                    ResponsePayload = resp.Content,
                    Details = resp,
                };
                eventList.Add(owsEvent);
                events = eventList.ToArray();
            }

            // events stays null when no response was received, so the completion then carries no
            // event.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData, false, events))
            {
                _actionCommands.AddNotComplete(owsAction, result);
            }

            _logger?.LogExit("---PerformExecuteCdmRequest");
        }



        #endregion deprecated

    }
}
