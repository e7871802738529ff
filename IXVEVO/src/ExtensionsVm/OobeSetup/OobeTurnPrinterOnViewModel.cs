/*
 * Drives the setup page that asks the user to turn the printer on. The constructor takes a device
 * manager and a logger, FirstTimeInit takes the shared setup helper out of the incoming command
 * args, Initialize sets up the shell title bar and records the progress state, and
 * NextButtonHandler sends the flow back to OobeInitialize. FirstTimeInit must run before
 * Initialize or NextButtonHandler, since both dereference the helper it stores. The page keeps
 * only two bindable flags of its own; navigation and progress state live in the shared helper.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeTurnPrinterOnViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private bool _showHelpInfoOverlay;
        /// <summary>
        /// The logger is checked before the device manager, so when both are null the exception
        /// names logger.
        /// </summary>
        public OobeTurnPrinterOnViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeTurnPrinterOn)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            _deviceManager = deviceManager;
            _logger = logger;
        }
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                SetProperty(ref _waitingForData, value, "WaitingForData");
            }
        }
        public bool DisplayInfoHelpOverlay
        {
            get
            {
                return _showHelpInfoOverlay;
            }
            set
            {
                SetProperty(ref _showHelpInfoOverlay, value, "DisplayInfoHelpOverlay");
            }
        }
        /// <summary>
        /// Stores the args and the helper they carry, throwing ArgumentNullException if either is
        /// null. It then hands both to the base class as ExtensionEventArgs and HelperObject, and
        /// copies CanCreateOwsSession from the args onto the shared helper so later pages read it
        /// there.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartApps);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }
        public void Initialize()
        {
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                pageTitle: null,
                backButtonPageId: PageId.OobeInitialize,
                showBack: false,
                showCancel: false,
                cancelListener: null,
                showBackButton: false,
                showHomeButton: true,
                showCancelButton: false,
                showDoneButton: false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            // Hides shell navigation and the software back button, so this page can be left only
            // through the home button enabled above or its own Next action.
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            // Records this page in the shared progress state as soon as it is shown.
            _oobeSetupHelper.CurrentState = OobeProgressStates.TurnOnPrn;
            ShowCancelConfirmation = false;
        }

        public void NextButtonHandler()
        {
            // When the helper flags an exit from setup, the click does nothing.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                _oobeSetupHelper.GoToPage(PageId.OobeInitialize, _oobeArgs);
            }
        }
    }
}
