using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.ValueStore;
using System;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Auth;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// ViewModel for the Ethernet screen
    /// </summary>
    public class OobeEthernetViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;

        private bool _showOkButton;
        private bool _yesSelection;
        private bool _noSelection;
        private bool _isYesSelected;

        private int _okClickCount;

        /// <summary>
        /// Constructor for the Ethernet screen
        /// </summary>
        public OobeEthernetViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeEthernet)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));
            _deviceManager = deviceManager;
            _logger = logger;
        }

        /// <summary>
        /// First initialization of OOBE viewmodel, only called when the ViewModel is constructed for the 1st time.
        /// </summary>
        /// <param name="oobeArgs">Parameter that contains initialization information for the OOBE viewModel</param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));
            // Helper and args are required here; Initialize and the handlers use them without null
            // checks.
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

        }

        /// <summary>
        /// Should the waiting screen UI animation be displayed
        /// </summary>
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        /// <summary>
        /// Should the OK button be displayed
        /// </summary>
        public bool ShowOkButton
        {
            get { return _showOkButton; }
            set { SetProperty(ref _showOkButton, value); }
        }

        /// <summary>
        /// Bind property for the yes radio button
        /// </summary>
        public bool YesSelection
        {
            get { return _yesSelection; }
            set { SetProperty(ref _yesSelection, value); }
        }

        /// <summary>
        /// Bind property for the no radio button
        /// </summary>
        public bool NoSelection
        {
            get { return _noSelection; }
            set { SetProperty(ref _noSelection, value); }
        }

        /// <summary>
        /// Bind property to determine which radio button was selected when OK is clicked
        /// </summary>
        public bool IsYesSelected
        {
            get { return _isYesSelected; }
            set { SetProperty(ref _isYesSelected, value); }
        }

        /// <summary>
        /// Method called from the view code after all view elements are populated to set up and adjust elements of the ViewModel.
        /// </summary>
        public void Initialize()
        {
            // Resets all selection state and the click count each time the view loads, so a page
            // that is reused starts from a clean state.
            _okClickCount = 0;
            ShowCancelConfirmation = false;
            WaitingForData = false;
            ShowOkButton = false;
            YesSelection = false;
            NoSelection = false;
            IsYesSelected = false;

            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            // Marks the setup progress as having found only a wired connection while this page is
            // showing.
            _oobeSetupHelper.CurrentState = OobeProgressStates.OnlyEthernetFound;
            // The cancel title is cleared, and cancel clicks are sent to this page's own handler.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
        }

        /// <summary>
        /// Enable the OK button after onloaded event as been called
        /// </summary>
        public void UpdateShowOkButton()
        {
            // Can show OK before any radio button is selected. NextButtonHandler then does not
            // navigate, because neither selection is set.
            ShowOkButton = true;
        }

        /// <summary>
        /// Navigation handler for the OK button click
        /// </summary>
        public void NextButtonHandler()
        {
            // Counts OK clicks since Initialize. The first OK with Yes selected only records the
            // choice and hides the button; a second OK is needed to go back.
            _okClickCount++;
            if (YesSelection)
            {
                IsYesSelected = true;
                //Transition to WiFi Connected
                _oobeSetupHelper.JustChangedToWifiNetwork = true;
            }

            if (NoSelection)
            {
                IsYesSelected = false;
                _oobeSetupHelper.JustChangedToWifiNetwork = false;
            }

            // The button is hidden after each click and shows again only when the radio handler or
            // UpdateShowOkButton runs again.
            ShowOkButton = false;

             _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
             HelperObject = _oobeSetupHelper;
            // Yes goes back only if setup is not being exited. No always goes back.
            if (_okClickCount > 1 && YesSelection && !_oobeSetupHelper.ExitOobeSetup)
                _oobeSetupHelper.GoBack(_oobeArgs);
            else if (NoSelection)
            {
                // This overrides the false set earlier for No, so the helper is left with true on
                // either choice whenever navigation happens.
                _oobeSetupHelper.JustChangedToWifiNetwork = true;
                _oobeSetupHelper.GoBack(_oobeArgs);
            }
        }

        /// <summary>
        /// Method called when either the Yes or No button are selected in the view
        /// </summary>
        public void RadioButton_OnCheckedHandler()
        {
            // OK is offered only once at least one option is chosen.
            if (YesSelection || NoSelection)
                ShowOkButton = true;
            else
                ShowOkButton = false;
        }
    }
}
