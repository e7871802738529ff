/*
 * Declares ActionViewRec, a notification view model that adds nothing to PrinterStatusInfoRec; its
 * constructors pass the IORef, cross-reference ID, UI helper, severity, priority and user-action
 * bits straight to the base.
 */
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.ActionCenter
{
    // <summary>
    // A View Model for a notification
    // </summary>
    public class ActionViewRec : PrinterStatusInfoRec
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public ActionViewRec() : base()
        { }

        public ActionViewRec(uint ioRef, uint xrefID, ICommonUiHelper commonUiHelper, AlertSeverity severity = AlertSeverity.Information, uint priority = 0, uint userActions = 0) : base(ioRef, xrefID, commonUiHelper, severity, priority, userActions)
        {
        }


    };


}
