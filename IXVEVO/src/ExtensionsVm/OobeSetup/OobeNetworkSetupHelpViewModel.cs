/*
 * View model for a help page in the out-of-box network setup flow, plus a small bindable
 * label/value item. FirstTimeInit must run before Initialize or either button handler, because
 * they all use the setup helper it stores. Initialize configures the shared title bar and progress
 * state. The Next and Back handlers navigate away through that title bar, passing on the same
 * event args.
 */
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeNetworkSetupHelpViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;

        private bool _waitingForData;
        private bool _displayShowMeHow;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;

        
        /// <summary>
        /// Throws ArgumentNullException for a null logger first, then for a null device manager.
        /// </summary>
        public OobeNetworkSetupHelpViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeNetworkSetupHelp)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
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
                SetProperty(ref _waitingForData, value);
            }
        }

        public bool DisplayShowMeHow
        {
            get
            {
                return _displayShowMeHow;
            }
            set
            {
                SetProperty(ref _displayShowMeHow, value);
            }
        }

        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;

            // The args are stored before this check, so a null helper still leaves _oobeArgs set
            // when the exception is thrown.
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            // Hands the args and helper to properties inherited from CancelPageViewModel.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;


            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
                       
        }
        public void Initialize()
        {
            //do not show cancel confirmation
            ShowCancelConfirmation = false;
            // Resets the waiting flag each time the page is shown, through SetProperty so bound
            // views are notified.
            WaitingForData = false;

            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(false);

            // Records on the shared helper that the flow is now at the network choice stage.
            _oobeSetupHelper.CurrentState = OobeProgressStates.OnNetwChoice;

            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);

            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;

            // Routes the title bar's cancel button to the inherited CancelButtonHandler.
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
        }

        /// <summary>
        /// Handle Next Button action
        /// </summary>
        public void NextButtonHandler()
        {
            //before navigating to new page, delete navigation stack - requirement 
            _oobeSetupHelper.ShellTitleBar.ClearBackStackToHome();
            // The back stack is cleared first, so the device picker becomes the new base of
            // navigation.
            _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.DevicePicker, _oobeArgs);
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, "DevicePicker", false, false, null, false, false, false);
        }

      
        public void BackButtonHandler()
        {
            // Goes straight to the setup choice page instead of popping the navigation stack.
            _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.OobeSetupChoice, _oobeArgs);
        }
    }

    public class NetworkItem : BindableBase
    {
        private string _value;

        public NetworkItem(string label, string value)
        {
            Label = label;
            InfoValue = value;
        }

        public string Label { get; set; }

        /// <summary>
        /// Only InfoValue raises change notification, so changing Label after construction does not
        /// update bound views.
        /// </summary>
        public string InfoValue
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }
    }
}
