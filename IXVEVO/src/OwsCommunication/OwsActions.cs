using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// The OwsActions message is the package from the Onboarding Service to the
    /// OCP API.
    /// It includes a set of new actions that the client needs to execute, with 
    /// details on the command to execute and what to use for a response. 
    /// It also includes a list of actions to revert in case the client app needs 
    /// to exit and cleanup.
    /// </summary>
    public class OwsActions
    {
        /// <summary>
        /// Contains the new Client Interaction Actions that the IXVEVO Smart 
        /// clients need to perform.
        /// </summary>
        public List<OwsAction> actions { get; set; }
        
        /// <summary>
        /// Indicates full completion of the onboarding service.
        /// </summary>
        public Boolean noRemainingActions { get; set; }

        /// <summary>
        /// A library of actions to revert in the case of the client needing to 
        /// exit the onboarding service.
        /// </summary>
        public List<OwsAction> exitActions { get; set; }

        /// <summary>
        /// Since 1.5.2
        /// This map contains key-value pairs representing the json response 
        /// after processing a stageComplete via /actionsget. 
        /// It not formatted as a OwsAction, to allow for processing of any 
        /// stages added in the future 
        /// to provide other parameters. For a stageComplete, this response might 
        /// include:
        /// - previousStageCompleted
        /// - previousStageCompletedResult
        /// - followOnStage
        /// Since 1.5.44
        /// This field is deprecated, and the follow on actions object should 
        /// be used instead. 
        /// It will remain in the API and populated for the case where the first 
        /// new action needs to invoke 
        /// the same activity-specific API service that was invoked before 
        /// stageComplete was called.
        /// </summary>
        public JObject onboardingStageServiceResult { get; set; }

        /// <summary>
        /// Logging summary. Null action lists print as empty, and a null stage result prints as
        /// nothing.
        /// </summary>
        public override string ToString()
        {
            // Each action is rendered through OwsAction.ToString, joined by ", ".
            string actionsStr = String.Join(", ", actions ?? new List<OwsAction>());
            string exitActionsStr = String.Join(", ", exitActions ?? new List<OwsAction>());
            // The null-conditional keeps a missing stage result from throwing. String.Format then
            // writes an empty string in its place.
            string stageResult = onboardingStageServiceResult?.ToString();

            return String.Format("noRemainingActions:{0} actions:{1} exitactions:{2} odStageResult:{3}", 
                noRemainingActions, actionsStr, exitActionsStr, stageResult);
        }
    }
}
