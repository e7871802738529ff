using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Base of the printer set-up pages: the page id, the set-up args and helper that
    /// FirstTimeInit hands in, and the cancel confirmation (cancel, confirm, manual install, hide).
    /// </summary>
    public class CancelPageViewModel : BindableBase
    {
        #region Private data members
        private bool _showCancelConfirmation;
        #endregion

        #region Construction
        public CancelPageViewModel(PageId pageId) : base(pageId)
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// The set-up args of the page, set in FirstTimeInit.
        /// </summary>
        public OobeExtCommandEventArgs ExtensionEventArgs { get; set; }

        /// <summary>
        /// The set-up helper of the page, set in FirstTimeInit.
        /// </summary>
        public IOobeSetupHelper HelperObject { get; set; }

        /// <summary>
        /// True while the cancel confirmation is shown.
        /// </summary>
        public bool ShowCancelConfirmation
        {
            get
            {
                return _showCancelConfirmation;
            }
            set
            {
                SetProperty(ref _showCancelConfirmation, value);
            }
        }
        #endregion

        #region Cancel handlers
        /// <summary>
        /// Cancel asks for confirmation first.
        /// </summary>
        public virtual void CancelButtonHandler()
        {
            ShowCancelConfirmation = true;
        }

        /// <summary>
        /// The user confirmed the cancel: the pages listening to the helper's cancel event end
        /// their work, and set-up goes home.
        /// </summary>
        public async void CancelConfirmedHandler()
        {
            HideCancelDialog();
            if (HelperObject == null)
            {
                return;
            }
            HelperObject.CurrentState = HelperObject.CurrentDevice == null ? OobeProgressStates.CancelNoDevice : OobeProgressStates.Cancel;
            HelperObject.OnCancelEvent(this, EventArgs.Empty);
            await HelperObject.GoHome(ExtensionEventArgs);
        }

        /// <summary>
        /// The user chose to install the printer by hand instead: set-up is cancelled and ends
        /// after the manual install page.
        /// </summary>
        public void ManualInstallHandler()
        {
            HideCancelDialog();
            if (HelperObject == null)
            {
                return;
            }
            HelperObject.CurrentState = OobeProgressStates.Cancel;
            HelperObject.ManualInstallThenExit = true;
            HelperObject.GoToPage(PageId.OobeManualInstall, ExtensionEventArgs);
        }

        public void HideCancelDialog()
        {
            ShowCancelConfirmation = false;
        }

        /// <summary>
        /// Before the cancel choices are shown: whether the computer has a print queue for the
        /// printer by now, which decides if the manual install is offered.
        /// </summary>
        protected async Task UpdateAssociatedStatus()
        {
            var helper = HelperObject;
            if (helper?.CurrentDevice == null || helper.IsDeviceInstalled || helper.Diagnostics == null)
            {
                return;
            }
            var device = await helper.Diagnostics.CheckIfDeviceIsAssociated(helper.CurrentDevice);
            if (device?.IsAssociated == true)
            {
                helper.CurrentDevice.Discovery.IsAssociated = true;
            }
        }
        #endregion

        /// <summary>
        /// Whether the printer being set up is on line.
        /// </summary>
        public bool IsDeviceConnected => HelperObject?.CurrentDevice?.IsOnline == true;

        /// <summary>
        /// Whether the printer being set up is on line and the computer has a print queue for it.
        /// </summary>
        public bool IsDeviceConnectedAndAssociated => IsDeviceConnected && HelperObject.CurrentDevice.IsAssociated;
    }
}
