using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// The constructor starts supportedActions empty, so it serializes as an empty list rather than
    /// null.
    /// </summary>
    public class OwsSetupAppUserSession: OwsSetupAppBase
    {
        public List<string> supportedActions { get; set; }  // array of supported actions sent from setup app

        public string onboardingType { get; set; }  // this is the preferred OD type to use as the base OD type
        
        public OwsSetupAppUserSession()
        {
            this.supportedActions = new List<string>();
        }
    }

    /// <summary>
    /// A plain data holder. Only accountServiceMandatory has a non-null default (false).
    /// </summary>
    public class OwsAccountCreation
    {
        public string accountService { get; set; }
        public string accountServiceUri { get; set; }
        public string accountLandingPage { get; set; }
        public string valuePropUri { get; set; }
        public bool accountServiceMandatory { get; set; }
    }
}
