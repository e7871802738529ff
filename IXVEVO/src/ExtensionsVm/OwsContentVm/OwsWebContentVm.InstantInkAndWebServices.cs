/*
 * Two OWS action handlers on a partial view model class. The first reads the current device's
 * consumable configuration and then its subscription declaration. Each read gets up to five tries,
 * 100 ms apart, and stops early if the flow is cancelled. It copies per-supply values into session
 * data and reports Success or LostCommunication through the OWS library. The second enables device
 * web services. A shared IsEnablingWebservices flag drops overlapping calls. It logs start and end
 * timestamps and data-collection events, reads timeout and waitForCompletion from the action
 * parameters, and dispatches to a Gen1 or a Gen2/UCDE path.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json.Linq;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Http;
using IXVEVO.Ows;
using IXVEVO.OwsCommunication;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
#endregion namespace

namespace IXVEVO.ExtensionsVm.OwsContentVm
{
    public partial class OwsWebContentVm : BindableBase
    {
        /// <summary>
        /// Implementation of OWS Action "GetInstantInkSuppliesInfo"
        /// </summary>
        /// <param name="owsAction"></param>
        /// <returns></returns>
        async Task PerformGetInstantInkSuppliesInfo(OwsAction owsAction)
        {
            _logger?.LogEnter("---PerformGetInstantInkSuppliesInfo");
            // With the pre-decrement in the loop test, a start of 5 gives exactly five attempts:
            // retries reaches 4, 3, 2, 1, 0, and the test fails at -1.
            int retries = 5;
            bool success = false;
            InstantInkOfferStatusEnum setInstantInkOfferStatus = InstantInkOfferStatusEnum.Undefined;
            List<ConsumerConfigOobeInfoContainer> setConsumerConfigOobeInfoList = new List<ConsumerConfigOobeInfoContainer>();

            //////////////////////////////////////////////////////
            while ((--retries >= 0) && !IsFlowCancelled)
            {
                // The callback replaces the list only for a non-null response, so a null response
                // leaves it empty, and the Count check below then treats the read as a failure.
                success = await _deviceManager.DeviceOperationService.GetConsumableConfigInfoForOobe(CurrentDevice,
                                                                                                     (resp) =>
                                                                                                     {
                                                                                                         if (resp != null)
                                                                                                         {
                                                                                                             setConsumerConfigOobeInfoList.Clear();
                                                                                                             // From here the variable refers to the response list
                                                                                                             // object itself rather than a copy.
                                                                                                             setConsumerConfigOobeInfoList = resp;
                                                                                                         }
                                                                                                     });
                if (success) break;
                await Task.Delay(100);
            }
            //////////////////////////////////////////////////////
            if (success && setConsumerConfigOobeInfoList.Count > 0)
            {
                // The four lists are cleared together and refilled in one loop, so index i in each
                // list describes the same consumable and all lists keep equal length.
                _sessionData.device.isSETUP.Clear();
                _sessionData.device.isTrial.Clear();
                _sessionData.device.supplyLevels.Clear();
                _sessionData.device.supplyStates.Clear();

                foreach (var cc in setConsumerConfigOobeInfoList)
                {
                    _sessionData.device.isSETUP.Add(cc.IsSetup);
                    _sessionData.device.isTrial.Add(cc.IsTrial);
                    _sessionData.device.supplyLevels.Add((int)cc.PercentageLevelRemaining);
                    _sessionData.device.supplyStates.Add(cc.ConsumableStateAsString);
                }
                // Reaching here needs a successful read with at least one entry; anything else,
                // including a successful but empty read, becomes LostCommunication.
                success = true;
            }
            else success = false;

            //////////////////////////////////////////////////////
            var result = success ? CompletionCodeEnum.Success : CompletionCodeEnum.LostCommunication;
            // The result is already fixed by the first phase; the retry counter and flag are reset
            // so the subscription read gets its own five attempts and cannot change the reported
            // result.
            retries = 5;
            success = false;
            if (result == CompletionCodeEnum.Success)
            {
                // This loop runs only when supplies were read, so a LostCommunication result skips
                // the subscription query entirely.
                while ((--retries >= 0) && !IsFlowCancelled)
                {
                    success = await _deviceManager.DeviceOperationService.GetConsumerSubscriptionDeclaration(CurrentDevice,
                                                                                                             (resp) =>
                                                                                                                {
                                                                                                                    setInstantInkOfferStatus = resp;
                                                                                                                });
                    if (success) break;
                    await Task.Delay(100);
                }
                //////////////////////////////////////////////////////
                if (success && setInstantInkOfferStatus != InstantInkOfferStatusEnum.Undefined)
                {
                    _sessionData.device.initialInkSubscriptionDeclaration = MapToOwsString(setInstantInkOfferStatus.ToString());
                }
            }

            // When the completion cannot be delivered, the action is queued as not complete with
            // the same result code.
            if (!await _owsLib.SetActionCompletion(owsAction, result, _sessionData))
                _actionCommands.AddNotComplete(owsAction, result);
            _logger?.LogExit("---PerformGetInstantInkSuppliesInfo");
        }

        /// <summary>
        /// The Print Utility or FFU flow can invoke the enable device webservices Ows action. The call to enable the webservices is time consuming.
        /// So have been asked to into it asynchronously, i.e. waitforCompletion == false
        /// </summary>
        /// <param name="owsAction"></param>
        /// <returns></returns>
        async Task PerformEnableWebServices(OwsAction owsAction)
        {
            // A second call while enabling is in progress returns at once, with no completion
            // reported and no logging.
            if (IsEnablingWebservices)
            {
                //fire & forget, don't wait
                return;
            }

            _logger?.LogEnter(() => $"---PerformEnableWebServices {owsAction.command}");
            try
            {
                // record the time stamps of call for post processing on enable webservice time when the data collection file is available on ivs
                IsEnablingWebservices = true;
                // The "O" format gives an ISO 8601 round-trip timestamp, and the Start/End pair
                // brackets the whole enable operation.
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_PerformEnableWebServices", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                                                    DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "StartPerformEnableWebServices");

                var suggestedTimeout = 0;
                var waitForCompletion = false;

                //OWS says: "seconds to wait before giving up on completion"
                if (owsAction.Params.ContainsKey("timeout"))
                {
                    // Convert.ToInt32 returns 0 for a null string but throws FormatException for
                    // non-numeric text, which propagates after the finally block runs.
                    suggestedTimeout = Convert.ToInt32(owsAction.Params["timeout"]?.ToString());
                }

                //OWS says: "true or false to indicate if method should wait for completion",
                //But simulator printers respond before enabling the webservices, and IVS api end polls for the response,
                //so may never know when the service is enabled
                if (owsAction.Params.ContainsKey("waitForCompletion"))
                {
                    // The comparison is case-insensitive through ToLower, and any other value,
                    // including null, leaves waitForCompletion false.
                    if (owsAction.Params["waitForCompletion"]?.ToString()?.ToLower() == "true")
                    {
                        waitForCompletion = true;
                    }
                }
                _logger?.LogInfo(() => $"---PerformSetupCommand EnableWebServices param wait = {waitForCompletion} timeout = {suggestedTimeout}");
                // The timeout is raised to at least 240 only when waiting is requested and a
                // positive timeout was given. For example, 60 becomes 240, while 0 stays 0 and 300
                // stays 300.
                if (waitForCompletion && suggestedTimeout > 0 && suggestedTimeout < 240)
                {
                    suggestedTimeout = 240;
                }

                if (IsGen2orUcdePrinter)
                {
                    // The two helpers take timeout and wait flag in opposite argument order, so
                    // keep each call's order matched to its signature.
                    await PerformEnableWebServicesForGen2UCDEPrinter(
                        owsAction,
                        waitForCompletion,
                        suggestedTimeout);
                }
                else
                {
                    await PerformEnableWebServicesForGen1Printer(owsAction,
                        suggestedTimeout,
                        waitForCompletion);
                }
                _logger?.LogInfo("---PerformEnableWebServices back");
                
            }
            finally
            {
                // Clearing the flag here lets the next enable request run instead of being dropped
                // by the guard above.
                IsEnablingWebservices = false;
                OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_PerformEnableWebServices", DateTime.Now.ToString("O") ?? ""));
                DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
                                                                    DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", "EndPerformEnableWebServices");
                _logger?.LogExit("---PerformEnableWebServices");
            }
        }
    }
}
