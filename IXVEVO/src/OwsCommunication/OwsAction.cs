using IXVEVO.Ows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// The Onboarding Service reads a collection of all actions 
    /// (OwsSupportedActionsEnum since 1.5.12) Client needs to execute or mimick execution (OwsSupportedActionsEnum since 1.5.12).
    /// Some of these actions are immediate while some actions, once completed, 
    /// will cause onboarding service to take action.
    /// </summary>
    public class OwsAction
    {
        /// <summary>
        /// Contains the command that IXVEVO Smart clients need to perform.
        /// </summary>
        public OwsSupportedActionsEnum command { get; set; }

        /// <summary>
        /// This optional field can contain any number of name value pair to execute the command.
        /// It is serialized and deserialized on the service and client as a generic name value collection.
        /// </summary>
        public Dictionary<string, object> Params { get; set; }

        /// <summary>
        /// The HTTP endpoint for the command action to be executed.
        /// </summary>
        public string resultUrl { get; set; }

        /// <summary>
        /// The extension and the id the service gave this action, and the work token that goes with it.
        /// </summary>
        public string extensionId { get; set; }

        public string actionId { get; set; }

        public string workToken { get; set; }

        public OwsAction()
        {
        }

        /// <summary>
        /// Params is copied entry by entry into a new dictionary, so later changes to
        /// paramDictionary do not reach this action. A null paramDictionary leaves Params null
        /// rather than empty.
        /// </summary>
        public OwsAction(OwsSupportedActionsEnum enumCommand, Dictionary<string, object> paramDictionary, string result)
        {
            this.command = enumCommand;

            if (paramDictionary != null)
            {
                this.Params = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> d in paramDictionary)
                {
                    // Add throws on a duplicate key. The source dictionary cannot hold duplicates,
                    // so the copy keeps its keys unchanged.
                    this.Params.Add(d.Key, d.Value);
                }
            }

            this.resultUrl = result;
        }

        /// <summary>
        /// Renders each parameter as a KeyValuePair string, for example "cmd:X url:u params:[a, 1],
        /// [b, 2]". Null Params gives an empty params part.
        /// </summary>
        public override string ToString()
        {
            string paramsStr = String.Join(", ", (Params ?? new Dictionary<string, object>()).Select(kvp => kvp));

            return String.Format("cmd:{0} url:{1} params:{2}", this.command, this.resultUrl, paramsStr);
        }
    }
}
