using IXVEVO.Ows;
using System;
using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// ActionCompletion object is sent back to OnboardingService through SDK 
    /// so the state machine can determine the next state of onboarding flow.
    /// </summary>
    public class ActionCompletion
    {
        //Required element [Enum]
        public CompletionCodeEnum completionCode { get; set; }

        /// <summary>
        /// Untyped payload whose shape depends on completionCode. Consumers must cast or inspect it
        /// at run time.
        /// </summary>
        public object value { get; set; }

        /// <summary>
        /// Events attached to the completion. May be null, since nothing here initializes it.
        /// </summary>
        public ICollection<IXVEVO.Ows.OwsEvent> events { get; set; }
    }
}
