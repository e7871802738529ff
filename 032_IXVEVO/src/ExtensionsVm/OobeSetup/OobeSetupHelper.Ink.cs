using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeSetupHelper
    {
        // the printer's ink-subscription declaration, as OwsWebContentVm reads it back after a set
        public InstantInkOfferStatusEnum oobeInkSubscriptionStatus { get; set; }
    }
}
